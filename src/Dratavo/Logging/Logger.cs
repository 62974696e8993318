/*
 * Static, process-wide log that drops entries below LogLevel, builds a LogFileEntry for each
 * remaining call and hands it to every registered writer. Init opens a LogFileWriter, swaps it in
 * for the previous file writer, records the directory and logs a start entry. One lock guards the
 * writer list, the directory list and the file writer, and Write holds it for the whole hand-off.
 * A single Json.NET serializer is shared by the file writers and by Serialize. GetLogs and
 * GetCrashDumps list a directory's files by last write time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Dratavo.Logging
{
    /// <summary>
    /// The process-wide log. Entries below LogLevel are dropped; the rest go to every writer,
    /// once Init has added the log file writer. Before Init nothing is written.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Guards _writers, _logDirs and _fileWriter, and is held across each hand-off, so Init
        /// cannot swap writers in the middle of one.
        /// </summary>
        private static readonly object _sync = new object();
        private static readonly List<ILogWriter> _writers = new List<ILogWriter>();
        private static readonly List<string> _logDirs = new List<string>();
        /// <summary>
        /// Kept apart from _writers so a later Init can dispose and remove it, and so Flush can
        /// reach it.
        /// </summary>
        private static LogFileWriter _fileWriter;

        /// <summary>
        /// Compared by enum number, so the default Info (2) drops Trace (0) and Debug (1) but
        /// passes Warn (3).
        /// </summary>
        public static LogLevel LogLevel { get; set; } = LogLevel.Info;

        /// <summary>
        /// The directories that Init has written logs into.
        /// </summary>
        public static IEnumerable<string> LogDirs
        {
            get
            {
                lock (_sync)
                {
                    // Returns a copy, so callers can enumerate it outside the lock while Init adds
                    // to the list.
                    return _logDirs.ToArray();
                }
            }
        }

        /// <summary>
        /// Created once, when the type is first used.
        /// </summary>
        internal static JsonSerializer Serializer { get; } = CreateSerializer();

        /// <summary>
        /// Opens a new log file in the config's directory (made if missing), drops the oldest ones
        /// beyond LogRetainCount and writes a start line naming the version.
        /// </summary>
        public static void Init(LoggerConfig config, Version version)
        {
            // Must run before the LogFileWriter constructor, which opens a file in this directory
            // and lists it.
            Directory.CreateDirectory(config.LogDirectory);
            // The file is opened and old files are deleted outside the lock, so concurrent Writes
            // still reach the previous writer meanwhile.
            var writer = new LogFileWriter(config);
            writer.Initialize(Serializer);
            lock (_sync)
            {
                // On the first Init both calls do nothing, because _fileWriter is null. Otherwise
                // the old writer is disposed under the lock, so no Write can reach it afterwards.
                _fileWriter?.Dispose();
                _writers.Remove(_fileWriter);
                _fileWriter = writer;
                _writers.Add(writer);
                // Uses ordinal string equality, so the same folder spelled with different case is
                // added twice.
                if (!_logDirs.Contains(config.LogDirectory))
                {
                    _logDirs.Add(config.LogDirectory);
                }
            }
            // Goes through the level check like any entry, so with LogLevel at Warn or higher the
            // start line is dropped.
            Write(LogLevel.Info, null, DateTime.UtcNow, null, "Log started", new { config.Name, Version = version?.ToString() });
        }

        public static void Flush()
        {
            lock (_sync)
            {
                // Only the file writer is flushed; other writers in _writers are not.
                _fileWriter?.Flush();
            }
        }

        /// <summary>
        /// The log files in dir, newest last.
        /// </summary>
        public static IEnumerable<string> GetLogs(string dir) => GetFiles(dir, "*.log");

        public static IEnumerable<string> GetCrashDumps(string dir) => GetFiles(dir, "*.dmp");

        public static string Serialize(object value)
        {
            using (var writer = new StringWriter())
            {
                // The shared settings mark each serialization error as handled, so Json.NET goes
                // on instead of throwing.
                Serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static void Trace(string message, object data = null) => Write(LogLevel.Trace, null, DateTime.UtcNow, null, message, data);
        public static void Trace(Exception ex, string message = null, object data = null) => Write(LogLevel.Trace, null, DateTime.UtcNow, ex, message, data);
        public static void Debug(string message, object data = null) => Write(LogLevel.Debug, null, DateTime.UtcNow, null, message, data);
        public static void Debug(Exception ex, string message = null, object data = null) => Write(LogLevel.Debug, null, DateTime.UtcNow, ex, message, data);
        public static void Info(string message, object data = null) => Write(LogLevel.Info, null, DateTime.UtcNow, null, message, data);
        public static void Info(Exception ex, string message = null, object data = null) => Write(LogLevel.Info, null, DateTime.UtcNow, ex, message, data);
        public static void Warn(string message, object data = null) => Write(LogLevel.Warn, null, DateTime.UtcNow, null, message, data);
        public static void Warn(Exception ex, string message = null, object data = null) => Write(LogLevel.Warn, null, DateTime.UtcNow, ex, message, data);
        public static void Error(string message, object data = null) => Write(LogLevel.Error, null, DateTime.UtcNow, null, message, data);
        public static void Error(Exception ex, string message = null, object data = null) => Write(LogLevel.Error, null, DateTime.UtcNow, ex, message, data);
        public static void Fatal(string message, object data = null) => Write(LogLevel.Fatal, null, DateTime.UtcNow, null, message, data);
        public static void Fatal(Exception ex, string message, object data = null) => Write(LogLevel.Fatal, null, DateTime.UtcNow, ex, message, data);

        /// <summary>
        /// Builds the entry and hands it to each writer. A writer that throws is skipped, so
        /// logging never throws back into the caller.
        /// </summary>
        internal static void Write(LogLevel level, string source, DateTime timestamp, Exception ex, string message, object data)
        {
            // Checked first, so a dropped entry costs no stack capture and no working-set read.
            if (level < LogLevel)
            {
                return;
            }

            // Built outside the lock. A null message falls back to the exception's message. The
            // caller's stack is captured only when there is no exception and the level is Error,
            // Fatal or AssertionFailed.
            var entry = new LogFileEntry
            {
                Timestamp = timestamp,
                Level = level,
                Source = source,
                ThreadID = Thread.CurrentThread.ManagedThreadId,
                MemoryKB = Environment.WorkingSet / 1024f,
                Message = message ?? ex?.Message,
                Data = data,
                Error = ex != null ? new LogFileError(ex) : null,
                StackTrace = ex == null && level >= LogLevel.Error ? StackTraceConverter.GetFrames(null, true) : null,
            };

            // Holding the lock over the whole loop means every writer sees entries in the same
            // order.
            lock (_sync)
            {
                foreach (var writer in _writers)
                {
                    try
                    {
                        writer.Write(entry);
                    }
                    catch
                    {
                        // A failing writer must not break the caller.
                    }
                }
            }
        }

        private static IEnumerable<string> GetFiles(string dir, string pattern)
        {
            // A missing folder gives an empty list rather than an exception.
            if (!Directory.Exists(dir))
            {
                return Enumerable.Empty<string>();
            }
            // OrderBy is stable, so files with equal write times keep their GetFiles order.
            // ToArray runs the query now, so the result does not change if the folder does.
            return Directory.GetFiles(dir, pattern).OrderBy(File.GetLastWriteTimeUtc).ToArray();
        }

        private static JsonSerializer CreateSerializer()
        {
            // NullValueHandling.Ignore omits null properties, so an entry without an exception has
            // no Error key in its JSON line.
            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = new LoggingContractResolver(),
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore,
                Error = (sender, args) => args.ErrorContext.Handled = true,
            });
            serializer.Converters.Add(new StackTraceConverter());
            return serializer;
        }

        /// <summary>
        /// Writes each type marked with LoggingConverterAttribute through the converter it names.
        /// </summary>
        private class LoggingContractResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                // DefaultContractResolver caches contracts, so this runs once per type for the
                // shared serializer.
                var contract = base.CreateContract(objectType);
                // The attribute is looked up with inherit set to true, so subclasses of a marked
                // type use its converter too.
                var attribute = objectType.GetCustomAttribute<LoggingConverterAttribute>(true);
                if (attribute != null)
                {
                    contract.Converter = attribute.CreateJsonConverter();
                }
                return contract;
            }
        }
    }
}
