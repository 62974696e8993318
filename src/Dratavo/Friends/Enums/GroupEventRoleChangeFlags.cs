using System;

namespace Dratavo.Friends.Enums
{
    /// <summary>
    ///  Flags representing what about a role was changed.
    /// </summary>
    [Flags]
    public enum GroupEventRoleChangeFlags
    {
        /// <summary>
        /// Single bits that combine, e.g. Name | Color = 9; the next free bit is 32.
        /// </summary>
        None = 0,
        Name = 1,
        Rank = 2,
        Permissions = 4,
        Color = 8,
        Badge = 16
    }
}
