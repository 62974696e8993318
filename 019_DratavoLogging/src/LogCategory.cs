using System;

namespace Dratavo.Logging
{
    /// <summary>
    /// A named log: each entry goes to <see cref="Logger"/> with the category name in front.
    /// </summary>
    public class LogCategory
    {
        public LogCategory(string name)
        {
            Name = name;
        }

        public string Name { get; }

        private string Format(string message) => "[" + Name + "] " + message;

        public void Trace(string message, object data = null) => Logger.Trace(Format(message), data);
        public void Trace(Exception ex, string message = null, object data = null) => Logger.Trace(ex, Format(message), data);
        public void Debug(string message, object data = null) => Logger.Debug(Format(message), data);
        public void Debug(Exception ex, string message = null, object data = null) => Logger.Debug(ex, Format(message), data);
        public void Info(string message, object data = null) => Logger.Info(Format(message), data);
        public void Info(Exception ex, string message = null, object data = null) => Logger.Info(ex, Format(message), data);
        public void Warn(string message, object data = null) => Logger.Warn(Format(message), data);
        public void Warn(Exception ex, string message = null, object data = null) => Logger.Warn(ex, Format(message), data);
        public void Error(string message, object data = null) => Logger.Error(Format(message), data);
        public void Error(Exception ex, string message = null, object data = null) => Logger.Error(ex, Format(message), data);
        public void Fatal(string message, object data = null) => Logger.Fatal(Format(message), data);
        public void Fatal(Exception ex, string message, object data = null) => Logger.Fatal(ex, Format(message), data);
    }
}
