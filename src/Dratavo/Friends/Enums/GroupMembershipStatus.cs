namespace Dratavo.Friends.Enums
{
    /// <summary>
    ///  Represents the membership status of a member of a group.
    /// </summary>
    public enum GroupMembershipStatus
    {
        /// <summary>
        ///  The user is subscribed to the group and may participate.
        /// </summary>
        Subscribed = 0,

        /// <summary>
        ///  The user was once subscribed, but has since unsubscribed.
        /// </summary>
        Unsubscribed
    }
}
