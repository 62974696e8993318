using System;
using System.Diagnostics;

namespace Dratavo.Logging
{
    /// <summary>
    /// One log entry, as handed to each ILogWriter and written as one JSON line.
    /// </summary>
    public class LogFileEntry
    {
        public DateTime Timestamp { get; set; }

        public LogLevel Level { get; set; }

        /// <summary>
        /// Name of the LogCategory that wrote the entry; null for the static Logger.
        /// </summary>
        public string Source { get; set; }

        public int ThreadID { get; set; }

        public float MemoryKB { get; set; }

        public string Message { get; set; }

        public object Data { get; set; }

        public LogFileError Error { get; set; }

        /// <summary>
        /// The caller's stack, kept for Error and worse entries that carry no exception.
        /// </summary>
        public string[] StackTrace { get; set; }
    }

    /// <summary>
    /// The exception of a log entry: its type, message and stack frames, and the inner one.
    /// </summary>
    public class LogFileError
    {
        public LogFileError()
        {
        }

        public LogFileError(Exception ex)
        {
            Type = ex.GetType().FullName;
            Message = ex.Message;
            Stack = StackTraceConverter.GetFrames(new StackTrace(ex, true));
            if (ex.InnerException != null)
            {
                Inner = new LogFileError(ex.InnerException);
            }
        }

        public string Type { get; set; }

        public string Message { get; set; }

        public string[] Stack { get; set; }

        public LogFileError Inner { get; set; }
    }

    /// <summary>
    /// A named set of entries, as Logger.Serialize writes it for a report.
    /// </summary>
    public class LogFile
    {
        public string Name { get; set; }

        public DateTime Start { get; set; }

        public LogFileEntry[] LogEntries { get; set; }
    }
}
