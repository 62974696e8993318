/*
 * Model for a log entry with level, category, message, time, arguments and any attached errors;
 * SentinelLogError holds each error's message, name, stack and type.
 */
namespace Twitch.Sentinel.Models
{
    public class SentinelLogEntry
    {
        public SentinelLogLevel Level { get; set; }
        public string Category { get; set; }
        public SentinelLogError[] Errors { get; set; }
        public string Message { get; set; }
        public long Time { get; set; }
        public object[] Args { get; set; }
    }

    public class SentinelLogError
    {
        public string Message { get; set; }
        public string Name { get; set; }
        public string Stack { get; set; }
        public SentinelLogErrorType Type { get; set; }
    }
}
