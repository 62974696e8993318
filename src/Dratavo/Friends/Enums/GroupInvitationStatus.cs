namespace Dratavo.Friends.Enums
{
    /// <summary>
    ///  Represents the activity status of a group invitation
    /// </summary>
    public enum GroupInvitationStatus
    {
        /// <summary>
        ///  The invitation is active
        /// </summary>
        Active = 0,

        /// <summary>
        ///  The invitation is inactive and can no longer be used.
        /// </summary>
        Invalid,
        /// <summary>
        /// Third value, 2; sent as a number, so its position must stay fixed.
        /// </summary>
        Defunct
    }
}
