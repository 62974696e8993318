using System;

namespace Dratavo.Friends.Enums
{
    /// <summary>
    ///  Flags representing what about community general settings were changed.
    /// </summary>
    [Flags]
    public enum GroupEventCommunityChangeFlags
    {
        /// <summary>
        /// Single bits that combine; SyncEmotes | GracePeriod = 3.
        /// </summary>
        None = 0,
        SyncEmotes = 1,
        GracePeriod = 2
    }
}
