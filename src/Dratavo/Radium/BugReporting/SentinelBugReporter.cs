/*
 * Turns bug reports and logged errors into Sentinel error reports and submits them. Both public
 * entry points fill a SentinelReportOptions and pass it to ReportToSentinel. ReportToSentinel
 * wraps it in one error, one log entry and one error report, then posts the result through a new
 * SentinelService. Build and device IDs live in static fields shared by every call, so set them
 * before reporting, or fallback values are sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dratavo.Logging;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Logging;
using Dratavo.Radium.Networking;
using Dratavo.Radium;
using Dratavo.Radium.BugReporting.Sentinel;
using Dratavo.ServiceClients;
using Dratavo.ServiceClients.Contracts;
using Twitch.Sentinel.Models;
using Twitch.Sentinel.Web.Contracts;

namespace Dratavo.Radium.BugReporting
{
    public class SentinelBugReporter
    {
        /// <summary>
        /// Read by every report; while null, the executing assembly's version is sent instead.
        /// </summary>
        private static string _buildID;

        /// <summary>
        /// While null, the string form of Guid.Empty is sent as the device ID.
        /// </summary>
        private static string _deviceID;

        public static void SetBuildID(string buildID)
        {
            _buildID = buildID;
        }

        public static void SetDeviceID(string deviceID)
        {
            _deviceID = deviceID;
        }

        public static ServiceResponse SubmitBugReport(BugReport bugReport)
        {
            // Title and message are joined with a colon and lowercased, so "Sync Failed" and
            // "Timeout" become "sync failed:timeout". Stack and ErrorMessage stay null, so
            // ReportToSentinel uses its fixed stack string and reuses the message as the error
            // message.
            var options = new SentinelReportOptions
            {
                Message = $"{bugReport.Title}:{bugReport.Message}".ToLower(),
                Category = bugReport.Type.ToString(),
                Level = SentinelLogLevel.Error,
            };

            return ReportToSentinel(options);
        }

        public static ServiceResponse ReportLoggedError(LogFileEntry logEntry)
        {
            // Stack entries are joined with CRLF only when a stack exists. A null Error leaves
            // both Stack and ErrorMessage null, so the fallbacks in ReportToSentinel apply.
            var options = new SentinelReportOptions
            {
                Message = logEntry.Message,
                Category = "log-file-entry",
                Stack = logEntry.Error?.Stack == null ? null : String.Join("\r\n", logEntry.Error?.Stack),
                ErrorMessage = logEntry.Error?.Message,
                Level = GetLogLevel(logEntry.Level),
            };

            return ReportToSentinel(options);
        }

        private static SentinelLogLevel GetLogLevel(Dratavo.Logging.LogLevel level)
        {
            // AssertionFailed is grouped with Debug, and any level not listed is sent as Error.
            switch (level)
            {
                case Dratavo.Logging.LogLevel.AssertionFailed:
                case Dratavo.Logging.LogLevel.Debug:
                    return SentinelLogLevel.Debug;
                case Dratavo.Logging.LogLevel.Info:
                    return SentinelLogLevel.Info;
                case Dratavo.Logging.LogLevel.Warning:
                    return SentinelLogLevel.Warn;
                case Dratavo.Logging.LogLevel.Error:
                    return SentinelLogLevel.Error;
                case Dratavo.Logging.LogLevel.Critical:
                    return SentinelLogLevel.Fatal;
                default:
                    return SentinelLogLevel.Error;
            }
        }

        private static ServiceResponse ReportToSentinel(SentinelReportOptions options)
        {
            var platform = "desktop";
            var product = "desklight";

            var message = options.Message;
            var category = options.Category;
            // One timestamp serves as both the log entry's Time and the report's ClientTime.
            var clientTime = DateTime.UtcNow.ToUnixTime();
            // When no stack was supplied, this fixed string is sent in its place.
            var exceptionStack = options.Stack ?? "http.a.js:1:1";
            var component = "twitch-agent";

            var releaseVersion = RadiumApp.ApplicationVersion.ToString();
            var deviceID = _deviceID ?? Guid.Empty.ToString();
            var buildID = _buildID ?? Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // The error message falls back to the report message when none was given, and Name
            // reuses the category.
            var error = new LogEntryErrorContract
            {
                Message = options.ErrorMessage ?? message,
                Name = category,
                Stack = exceptionStack,
                Type = SentinelLogErrorType.Caught,
            };

            var logEntry = new LogEntryContract
            {
                Level = options.Level,
                Category = category,
                Errors = new LogEntryErrorContract[] { error },
                Message = message,
                Time = clientTime,
                Args = new object[0],
            };

            var errorReport = new ErrorReportContract
            {
                Platform = platform,
                Product = product,
                BuildID = buildID,
                ReleaseVersion = releaseVersion,
                ClientTime = clientTime,
                DeviceID = deviceID,
                Component = component,
                LogEntries = new LogEntryContract[] { logEntry },
                OsFamily = "mac",
                OsVersion = Environment.OSVersion.Version.ToString(),
            };

            // A new client is built for each report, and the response from SubmitErrorReport is
            // returned unchanged.
            var serviceClient = new SentinelService(ServiceConstants.SentinelServiceHost);
            var response = serviceClient.SubmitErrorReport(errorReport);
            return response;
        }
    }
}
