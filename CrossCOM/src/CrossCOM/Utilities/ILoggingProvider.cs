using System;

namespace CrossCOM.Utilities
{
    /// <summary>
    /// Enum for the LoggingLevels from the most verbose (Analog to Info) to 
    /// the least verbose (Similar to only error messages)
    /// </summary>
    public enum LogEventLevel
    {
        /// <summary>
        /// The verbose logging.
        /// </summary>
        Verbose = 0,

        /// <summary>
        /// The debug
        /// </summary>
        Debug = 1,

        /// <summary>
        /// The information
        /// </summary>
        Information = 2,

        /// <summary>
        /// Another name for <see cref="Information"/>.
        /// </summary>
        Info = Information,

        /// <summary>
        /// The warning
        /// </summary>
        Warning = 3,

        /// <summary>
        /// Another name for <see cref="Warning"/>.
        /// </summary>
        Major = Warning,

        /// <summary>
        /// The error
        /// </summary>
        Error = 4,

        /// <summary>
        /// Another name for <see cref="Error"/>.
        /// </summary>
        Critical = Error,

        /// <summary>
        /// The fatal
        /// </summary>
        Fatal = 5,

        /// <summary>
        /// Off logging.
        /// </summary>
        Off = 6
    }

    /// <summary>
    /// The logging provider interface
    /// </summary>
    public interface ILoggingProvider
    {
        /// <summary>
        /// Gets or sets the logging.
        /// </summary>
        /// <value>
        /// The level of the logging.
        /// </value>
        LogEventLevel LoggingLevel { get; set; }

        /// <summary>
        /// Logs a message. 
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="messageType">The message type.</param>
        void LogMessage(string message, LogEventLevel messageType);

        /// <summary>
        /// Logs an Exception. Logged as Error type.
        /// </summary>
        /// <param name="ex">The ex.</param>
        void LogMessage(Exception ex);
    }

    /// <summary>
    /// Console logging provider
    /// </summary>
    /// <seealso cref="CrossCOM.Utilities.ILoggingProvider" />
    public class ConsoleLoggingProvider : ILoggingProvider
    {
        /// <summary>
        /// Gets or sets the level of the logging.
        /// </summary>
        /// <value>
        /// The logging level.
        /// </value>
        public LogEventLevel LoggingLevel { get; set; } = LogEventLevel.Verbose;

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        public void LogMessage(Exception ex)
        {
            // Only the message is written; stack trace and inner exceptions are left out.
            Console.WriteLine(ex.Message);
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="messageType">Type of the message.</param>
        public void LogMessage(string message, LogEventLevel messageType)
        {
            // Prints every message whatever messageType or LoggingLevel says; no filtering happens
            // here.
            Console.WriteLine(message);
        }
    }


}
