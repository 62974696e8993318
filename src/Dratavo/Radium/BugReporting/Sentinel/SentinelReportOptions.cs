/*
 * Holds the fields that SentinelBugReporter gathers for each report before ReportToSentinel builds
 * the Sentinel contracts from them.
 */
using System.Collections.Generic;
using Twitch.Sentinel.Models;

namespace Dratavo.Radium.BugReporting.Sentinel
{
    public class SentinelReportOptions
    {
        public string Message { get; set; }

        public string Category { get; set; }

        public string Stack { get; set; }

        public string ErrorMessage { get; set; }

        public SentinelLogLevel Level { get; set; }
    }
}
