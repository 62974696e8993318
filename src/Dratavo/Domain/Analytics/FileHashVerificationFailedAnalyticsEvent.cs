/*
 * Analytics payload for a file whose hash check failed, carrying the file id and a reason.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Analytics
{
    public class FileHashVerificationFailedAnalyticsEvent : AnalyticsEvent
    {
        private readonly string fileId;
        private readonly string reason;

        public FileHashVerificationFailedAnalyticsEvent(int fileId, string reason)
        {
            // The id is stored as text, so the dictionary sends it as a string under the key
            // modFileId.
            this.fileId = fileId.ToString();
            this.reason = reason;
        }

        public override Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>()
            {
                { "modFileId", this.fileId },
                { "reason", this.reason },
            };
        }
    }
}
