namespace Dratavo.Domain.ModSync
{
    /// <summary>
    /// Returns the status of the attempt to join a sync group.
    /// </summary>
    public enum JoinSyncGroupStatus
    {
        /// <summary>
        /// Successfully joined the sync group.
        /// </summary>
        Success,

        /// <summary>
        /// An unknown exception was thrown trying to join the sync group.
        /// </summary>
        UnknownException,

        /// <summary>
        /// The group could not be found.
        /// </summary>
        GroupNotFound,

        /// <summary>
        /// Trying to join a group this computer is already in.
        /// </summary>
        AlreadyInGroup
    }
}
