/*
 * Request contract for an error report, carrying build, device, platform and OS details plus a
 * list of log entries. LogEntryContract and LogEntryErrorContract repeat the fields of
 * SentinelLogEntry and SentinelLogError with the same enum types, so model entries can be copied
 * field by field. Keeping the two shapes in step keeps that copy one-to-one.
 */
using System;
using System.Collections.Generic;
using Twitch.Sentinel.Models;

namespace Twitch.Sentinel.Web.Contracts
{
    public class ErrorReportContract
    {
        public string Platform { get; set; }
        public string Product { get; set; }
        public string BuildID { get; set; }
        public long ClientTime { get; set; }
        public string DeviceID { get; set; }
        public string Component { get; set; }
        public LogEntryContract[] LogEntries { get; set; }
        public string OsFamily { get; set; }
        public string OsVersion { get; set; }
        public string ReleaseVersion { get; set; }
    }

    public class LogEntryContract
    {
        public SentinelLogLevel Level { get; set; }
        public string Category { get; set; }
        public LogEntryErrorContract[] Errors { get; set; }
        public string Message { get; set; }
        public long Time { get; set; }
        public object[] Args { get; set; }
    }

    public class LogEntryErrorContract
    {
        public string Message { get; set; }
        public string Name { get; set; }
        public string Stack { get; set; }
        public SentinelLogErrorType Type { get; set; }
    }
}
