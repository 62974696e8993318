namespace Dratavo.Radium.Addons.Enumerations
{
    /// <summary>
    /// Describes the result of a restore backup call. 
    /// </summary>
    public enum RestoreBackupResult
    {
        /// <summary>
        /// The restore was successful. 
        /// </summary>
        Successful = 0,

        /// <summary>
        /// Everything was the same. 
        /// </summary>
        NoChangedDetected = 1,

        /// <summary>
        /// The restore failed. 
        /// </summary>
        Failed = 2,

        /// <summary>
        /// The destination was not found.
        /// </summary>
        DestinationNotFound = 3,

        /// <summary>
        /// We failed to download the zip. 
        /// </summary>
        DownloadFailed = 4
    }
}
