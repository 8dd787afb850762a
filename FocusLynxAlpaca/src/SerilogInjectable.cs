/*
 * Routes messages into Serilog. Its constructor replaces the global Serilog logger with one
 * writing daily-rolling files under the local application data folder, so creating an instance
 * redirects every later Log call in the process. Messages below LoggingLevel are dropped, and the
 * rest go to the Serilog method of the same level. Exceptions are logged at Error.
 */
using CrossCOM.Utilities;
using Serilog;
using System;

namespace FocusLynx.Alpaca
{
    public class SerilogInjectable : ILoggingProvider
    {
        public LogEventLevel LoggingLevel { get; set; } = LogEventLevel.Information;

        private static string LoggingPath
        {
            get
            {
                // DoNotVerify returns the folder path even if it does not exist yet.
                var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);

                return System.IO.Path.Combine(localAppData, @"Radian/Logs/Focus");
            }
        }

        public SerilogInjectable()
        {
            // With a daily rolling interval Serilog inserts the date before the extension, so each
            // day writes its own file.
            var configuration  = new LoggerConfiguration()
                                .WriteTo.File(System.IO.Path.Combine(LoggingPath, "RadianFocus-Log-.txt"), outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", rollingInterval: RollingInterval.Day);

            var log = configuration.CreateLogger();
            Serilog.Log.Logger = log;
        }



        /// <summary>
        /// Logs a message at the Information level.
        /// </summary>
        public void LogMessage(string message)
        {
            LogMessage(message, LogEventLevel.Information);
        }

        public void LogMessage(string message, LogEventLevel messageType)
        {
            // Levels rise with severity, so under the default Information level, Verbose and Debug
            // messages return here.
            if (messageType < LoggingLevel) return;

            // The text goes in as a property of a fixed template, so braces in it are written as
            // they are rather than read as placeholders.

            switch (messageType)
            {
                case LogEventLevel.Verbose:
                    Log.Verbose("{Text:l}", message);
                    break;
                case LogEventLevel.Debug:
                    Log.Debug("{Text:l}", message);
                    break;
                case LogEventLevel.Information:
                    Log.Information("{Text:l}", message);
                    break;
                case LogEventLevel.Warning:
                    Log.Warning("{Text:l}", message);
                    break;
                case LogEventLevel.Error:
                    Log.Error("{Text:l}", message);
                    break;
                case LogEventLevel.Fatal:
                    Log.Fatal("{Text:l}", message);
                    break;
                // Catches values outside the named levels, such as a cast integer, and logs them
                // as Information.
                default:
                    Log.Information("{Text:l}", message);
                    break;
            }
        }

        public void LogMessage(Exception ex)
        {
            // Only the exception's message text is written; its stack trace is not.
            Log.Error("{Text:l}", ex.Message);
        }
    }
}
