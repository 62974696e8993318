namespace Dratavo.Friends.Enums
{
    /// <summary>
    ///  A reason why somebody is no longer in a group.
    /// </summary>
    public enum GroupMemberRemovedReason
    {
        /// <summary>
        ///  The user left the group
        /// </summary>
        Left = 0,

        /// <summary>
        ///  The user was kicked from the group
        /// </summary>
        Kicked,
        /// <summary>
        /// Third reason, 2; Left 0 is what an unset reason reads as.
        /// </summary>
        Banned
    }
}
