/*
 * Hand-written test doubles that record what they receive, so tests can assert on it. The logger
 * keeps only error and fatal messages. The analytics double keeps one "name error_id" string per
 * event. The Sentry double keeps every captured exception and the extras of the last call that had
 * some.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Common.Sentry;
using Dratavo.Logging;

namespace Dratavo.Tests.Services
{
    /// <summary>Logger that keeps the error lines; analytics and Sentry services that keep what they are sent.</summary>
    internal class RecordingLogger : ILogger
    {
        /// <summary>
        /// Error and Fatal add here; every other level is discarded.
        /// </summary>
        public readonly List<string> Errors = new List<string>();
        public void Trace(string message, object data = null) { }
        public void Trace(Exception ex, string message = null, object data = null) { }
        public void Debug(string message, object data = null) { }
        public void Debug(Exception ex, string message = null, object data = null) { }
        public void Info(string message, object data = null) { }
        public void Info(Exception ex, string message = null, object data = null) { }
        public void Warn(string message, object data = null) { }
        public void Warn(Exception ex, string message = null, object data = null) { }
        public void Error(string message, object data = null) => Errors.Add(message);
        /// <summary>
        /// With no message, the exception's message is stored instead.
        /// </summary>
        public void Error(Exception ex, string message = null, object data = null) => Errors.Add(message ?? ex.Message);
        public void Fatal(string message, object data = null) => Errors.Add(message);
        public void Fatal(Exception ex, string message, object data = null) => Errors.Add(message ?? ex.Message);
    }

    internal class RecordingAnalytics : Dratavo.Domain.Analytics.IAnalyticsService
    {
        public readonly List<string> Events = new List<string>();
        /// <summary>
        /// Both send methods record through the same path, so tests see one entry either way.
        /// </summary>
        public Task SendEventAsync(string eventName, Dratavo.Domain.Analytics.AnalyticsEvent analyticsEvent) => TrySendEventAsync(eventName, analyticsEvent);
        public Task<bool> TrySendEventAsync(string eventName, Dratavo.Domain.Analytics.AnalyticsEvent analyticsEvent)
        {
            // The event's dictionary must contain "error_id"; the entry joins the name and that id
            // with a space.
            Events.Add(eventName + " " + analyticsEvent.ToDictionary()["error_id"]);
            return Task.FromResult(true);
        }
        /// <summary>
        /// Modpack statistics are accepted and not recorded.
        /// </summary>
        public Task SendModpacksStatistics(IEnumerable<Dratavo.Radium.Minecraft.Analytics.ModpackStatsData> modpackStatsEvent) => Task.CompletedTask;
    }

    internal class RecordingSentry : ISentryService
    {
        public readonly List<Exception> Captured = new List<Exception>();
        /// <summary>
        /// LastExtras stays null until the overload with extras is called, and each such call
        /// replaces it.
        /// </summary>
        public Dictionary<string, string> LastExtras;
        public void CaptureException(Exception exception) => Captured.Add(exception);
        public void CaptureException(Exception exception, Dictionary<string, string> extras)
        {
            Captured.Add(exception);
            LastExtras = extras;
        }
        /// <summary>
        /// Tags are ignored.
        /// </summary>
        public void SetTag(string key, string value) { }
    }
}
