using System;
using System.Diagnostics;

namespace Dratavo.Logging
{
    /// <summary>
    /// Static log used by classes that get no <see cref="ILogger"/> injected. Each level has the
    /// same message and exception forms as <see cref="ILogger"/>; entries go to the trace
    /// listeners. Partial, so the logging setup (levels, files) can live beside it.
    /// </summary>
    public static partial class Logger
    {
        public static void Trace(string message, object data = null) => Write("TRACE", null, message, data);
        public static void Trace(Exception ex, string message = null, object data = null) => Write("TRACE", ex, message, data);
        public static void Debug(string message, object data = null) => Write("DEBUG", null, message, data);
        public static void Debug(Exception ex, string message = null, object data = null) => Write("DEBUG", ex, message, data);
        public static void Info(string message, object data = null) => Write("INFO", null, message, data);
        public static void Info(Exception ex, string message = null, object data = null) => Write("INFO", ex, message, data);
        public static void Warn(string message, object data = null) => Write("WARN", null, message, data);
        public static void Warn(Exception ex, string message = null, object data = null) => Write("WARN", ex, message, data);
        public static void Error(string message, object data = null) => Write("ERROR", null, message, data);
        public static void Error(Exception ex, string message = null, object data = null) => Write("ERROR", ex, message, data);
        public static void Fatal(string message, object data = null) => Write("FATAL", null, message, data);
        public static void Fatal(Exception ex, string message, object data = null) => Write("FATAL", ex, message, data);

        private static void Write(string level, Exception ex, string message, object data)
        {
            var line = $"{DateTime.UtcNow:O} {level} {message}";
            if (data != null)
            {
                line += " " + data;
            }

            if (ex != null)
            {
                line += Environment.NewLine + ex;
            }

            System.Diagnostics.Trace.WriteLine(line);
        }
    }
}
