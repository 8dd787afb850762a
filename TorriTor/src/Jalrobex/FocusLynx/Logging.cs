/*
 * Holds the logging provider used across this namespace; it starts as a console logger and
 * SetLogger replaces it. LogMessage forwards an exception and does nothing when the provider is
 * null.
 */
using CrossCOM.Utilities;
using System;

namespace Jalrobex.FocusLynx
{
    public static class Logging
    {
        internal static ILoggingProvider Logger { get; private set; }= new ConsoleLoggingProvider();

        public static void SetLogger(ILoggingProvider logger)
        {
            Logger = logger;
        }

        public static void LogMessage(Exception ex)
        {
            Logger?.LogMessage(ex);
        }
    }
}
