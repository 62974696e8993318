using System;
using Newtonsoft.Json.Linq;

namespace Dratavo.Logging
{
    /// <summary>
    /// A named source of log entries: each entry it writes carries its Name as Source and goes
    /// through the static Logger.
    /// </summary>
    public class LogCategory : ILogger
    {
        public LogCategory()
        {
        }

        public LogCategory(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The level meant for this category in beta builds.
        /// </summary>
        public LogLevel BetaLevel { get; set; }

        public void Trace(string message, object data = null) => Log(LogLevel.Trace, null, message, data);
        public void Trace(Exception ex, string message = null, object data = null) => Log(LogLevel.Trace, ex, message, data);
        public void Debug(string message, object data = null) => Log(LogLevel.Debug, null, message, data);
        public void Debug(Exception ex, string message = null, object data = null) => Log(LogLevel.Debug, ex, message, data);
        public void Info(string message, object data = null) => Log(LogLevel.Info, null, message, data);
        public void Info(Exception ex, string message = null, object data = null) => Log(LogLevel.Info, ex, message, data);
        public void Warn(string message, object data = null) => Log(LogLevel.Warn, null, message, data);
        public void Warn(Exception ex, string message = null, object data = null) => Log(LogLevel.Warn, ex, message, data);
        public void Error(string message, object data = null) => Log(LogLevel.Error, null, message, data);
        public void Error(Exception ex, string message = null, object data = null) => Log(LogLevel.Error, ex, message, data);
        public void Fatal(string message, object data = null) => Log(LogLevel.Fatal, null, message, data);
        public void Fatal(Exception ex, string message = null, object data = null) => Log(LogLevel.Fatal, ex, message, data);

        /// <summary>
        /// Writes an entry that happened at timestamp (e.g. one passed on from another library's log).
        /// </summary>
        public void Log(LogLevel level, DateTime timestamp, Exception ex, string message)
        {
            Logger.Write(level, Name, timestamp.Kind == DateTimeKind.Local ? timestamp.ToUniversalTime() : timestamp, ex, message, null);
        }

        /// <summary>
        /// Logs a JSON text as the entry's data; text that is not JSON is logged as the message.
        /// </summary>
        public void LogJson(string json)
        {
            JToken token;
            try
            {
                token = JToken.Parse(json);
            }
            catch (Exception)
            {
                Info(json);
                return;
            }
            Info("Data object", token);
        }

        private void Log(LogLevel level, Exception ex, string message, object data)
        {
            Logger.Write(level, Name, DateTime.UtcNow, ex, message, data);
        }
    }
}
