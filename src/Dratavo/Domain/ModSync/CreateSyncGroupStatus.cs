namespace Dratavo.Domain.ModSync
{
    /// <summary>
    /// Returns the status of the attempt to create a new sync group.
    /// </summary>
    public enum CreateSyncGroupStatus
    {
        /// <summary>
        /// Successfully created a new sync group.
        /// </summary>
        Success,

        /// <summary>
        /// An unknown exception was thrown trying to create a new sync group.
        /// </summary>
        UnknownException,

        /// <summary>
        /// There was already a sync group with the same name.
        /// </summary>
        GroupAlreadyExists
    }
}
