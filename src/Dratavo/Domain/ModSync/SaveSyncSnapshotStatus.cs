namespace Dratavo.Domain.ModSync
{
    /// <summary>
    /// Returns the status of the attempt to save a sync snapshot.
    /// </summary>
    public enum SaveSyncSnapshotStatus
    {
        /// <summary>
        /// Successfully saved the sync snapshot.
        /// </summary>
        Success,

        /// <summary>
        /// An unknown exception was thrown trying to save the sync snapshot.
        /// </summary>
        UnknownException,

        /// <summary>
        /// The group could not be found.
        /// </summary>
        GroupNotFound,

        /// <summary>
        /// The sync snapshot for this sync profile's game instance was not found.
        /// </summary>
        InstanceNotFound
    }
}
