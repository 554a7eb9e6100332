/*
 * Extension methods that hand an exception, with an optional format string and arguments, to Log
 * at trace, warning or error level.
 */
using Cylevo.Diagnostics;
using System;

namespace Cylevo
{
    internal static class ExceptionLoggingExtensions
    {
        /// <summary>
        /// Ignore still records the exception, at trace level.
        /// </summary>
        public static void Ignore(this Exception ex, string reasonFormat = null, params object[] args)
        {
            Log.Trace(ex, reasonFormat, args);
        }

        public static void LogWarning(this Exception ex, string format = null, params object[] args)
        {
            Log.Warn(ex, format, args);
        }

        public static void LogError(this Exception ex, string format = null, params object[] args)
        {
            Log.Error(ex, format, args);
        }
    }
}
