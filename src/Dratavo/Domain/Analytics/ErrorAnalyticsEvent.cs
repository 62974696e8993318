/*
 * Generic error event that pairs an optional game id with an error message.
 */
using System.Collections.Generic;
using Dratavo.Domain.Analytics.Errors;

namespace Dratavo.Domain.Analytics
{
    public class ErrorAnalyticsEvent : AnalyticsEvent
    {
        private string errorMessage;
        private string gameId;

        public ErrorAnalyticsEvent(int? gameId, string errorMessage)
        {
            this.errorMessage = errorMessage;
            // A null id stays null, and a value such as 432 becomes the string "432".
            this.gameId = gameId.HasValue ? gameId.ToString() : null;
        }

        public override Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>()
            {
                { "gameId", this.gameId },
                { "error_id", this.errorMessage },
            };
        }
    }
}
