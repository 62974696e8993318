using System;

namespace Dratavo.Friends.Enums
{
    /// <summary>
    /// Obsolete; ranks are spaced so that a higher number means a higher role, e.g. Admin 400 over
    /// Officer 300; Owner 1000 sits above them all.
    /// </summary>
    [Obsolete]
    public enum LegacyGroupRole
    {
        /// <summary>
        ///  No role, a guest in the group.
        /// </summary>
        None = 0,

        /// <summary>
        ///  Limited permission member of the group.
        /// </summary>
        Guest = 100,

        /// <summary>
        ///  A standard member.
        /// </summary>
        Member = 200,

        /// <summary>
        ///  An officer of the group.
        /// </summary>
        Officer = 300,

        /// <summary>
        ///  An administrator.
        /// </summary>
        Admin = 400,

        /// <summary>
        ///  An owner.
        /// </summary>
        Owner = 1000
    }
}
