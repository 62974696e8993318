namespace Dratavo.Domain.ModSync
{
    /// <summary>
    /// Returns the status of the attempt to leave a sync group.
    /// </summary>
    public enum LeaveSyncGroupStatus
    {
        /// <summary>
        /// Successfully left the sync group.
        /// </summary>
        Success,

        /// <summary>
        /// An unknown exception was thrown trying to leave the sync group.
        /// </summary>
        UnknownException,

        /// <summary>
        /// The group could not be found.
        /// </summary>
        GroupNotFound,

        /// <summary>
        /// This computer was not found in the sync group it is trying to leave.
        /// </summary>
        ComputerNotFound
    }
}
