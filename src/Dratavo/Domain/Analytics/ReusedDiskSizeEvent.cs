/*
 * Analytics payload reporting a byte size for one game under a type label, sent under the keys
 * gameId, type and size. The type string is passed through unchecked, and ReusedDiskSizeEventType
 * declares two such labels.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Analytics
{
    public class ReusedDiskSizeEvent : AnalyticsEvent
    {
        private readonly int GameId;
        private readonly long Size;
        private readonly string Type;

        public ReusedDiskSizeEvent(int gameId, long size, string type)
        {
            GameId = gameId;
            Size = size;
            Type = type;
        }

        public override Dictionary<string, object> ToDictionary() => new Dictionary<string, object>
        {
            { "gameId", GameId },
            { "type", Type },
            { "size", Size }
        };
    }
}
