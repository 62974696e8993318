/*
 * Analytics payload for a failed file download, carrying a status code, the location, cfPop and
 * the source URL of the request. The error_id is fixed rather than supplied, so every instance
 * reports the same error name.
 */
using System.Collections.Generic;
using Dratavo.Domain.Analytics.Errors;

namespace Dratavo.Domain.Analytics
{
    public class FileDownloadFailedAnalyticsEvent : AnalyticsEvent
    {
        private readonly string gameId;
        private readonly int statusCode;
        private readonly string location;
        private readonly string cfPop;
        private readonly string sourceUrl;

        public FileDownloadFailedAnalyticsEvent(int? gameId, int statusCode, string location, string cfPop, string sourceUrl)
        {
            // A null id stays null, and any other id is sent as a string.
            this.gameId = gameId.HasValue ? gameId.ToString() : null;
            this.statusCode = statusCode;
            this.location = location;
            this.cfPop = cfPop;
            this.sourceUrl = sourceUrl;
        }

        public override Dictionary<string, object> ToDictionary()
        {
            // error_id is always the text of GeneralErrorType.FileDownloadFailed, which is
            // "FileDownloadFailed".
            return new Dictionary<string, object>()
            {
                { "gameId", this.gameId },
                { "error_id", string.Format("{0}", GeneralErrorType.FileDownloadFailed) },
                { "statusCode", this.statusCode },
                { "location", this.location },
                { "cfPop", this.cfPop },
                { "sourceUrl", this.sourceUrl },
            };
        }
    }
}
