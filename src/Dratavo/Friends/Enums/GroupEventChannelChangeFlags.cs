using System;

namespace Dratavo.Friends.Enums
{
    /// <summary>
    ///  Flags representing what about channel settings were changed.
    /// </summary>
    [Flags]
    public enum GroupEventChannelChangeFlags
    {
        /// <summary>
        /// Values are single bits and combine, e.g. Title | Permissions = 5.
        /// </summary>
        None = 0,
        Title = 1,
        Motd = 2,
        Permissions = 4,
        Access = 8
    }
}
