/*
 * Writes debug and error messages to the trace listeners under a category of "Unified.Droid" plus
 * D or E. LogException formats an exception's type, message and stack trace, and ignores null.
 */
using System;
using System.Diagnostics;

namespace Unified.Droid.Utils
{
    public static class LogUtils
    {
        private const string Tag = "Unified.Droid";

        public static void LogDebug(string message)
        {
            Trace.WriteLine(message, Tag + " D");
        }

        public static void LogError(string message)
        {
            Trace.WriteLine(message, Tag + " E");
        }

        public static void LogException(this Exception exception)
        {
            if (exception == null)
                return;

            LogError(exception.GetType().Name + ": " + exception.Message + Environment.NewLine + exception.StackTrace);
        }
    }
}
