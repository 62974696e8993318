namespace Dratavo.Domain.ModSync
{
    /// <summary>
    /// The result of saving a backup for a sync profile.
    /// </summary>
    public enum SaveUserBackupStatus
    {
        /// <summary>
        /// A new backup has been saved.
        /// </summary>
        Success,

        /// <summary>
        /// An error occurred trying to save the backup.
        /// </summary>
        Failure,

        /// <summary>
        /// Encountered an unknown exception trying to save a backup.
        /// </summary>
        UnknownException,

        /// <summary>
        /// When auto delete mode is off, there will no matching backups to delete and no new files to backup.
        /// </summary>
        NoMatchingFiles,

        /// <summary>
        /// There was no change between the current files and the profile's fingerprint.
        /// </summary>
        NoChangeDetected,

        /// <summary>
        /// The expected fingerprint did not match, NO parameter was not used and the local files are not in sync.
        /// </summary>
        FingerprintMismatch,
    }
}
