namespace Dratavo.Radium.Addons {
    /// <summary>
    /// The result of the file type association request
    /// </summary>
    public enum FileAssociationResult {
        /// <summary>
        /// The operation succeeded.
        /// </summary>
        Successful,

        /// <summary>
        /// We don't have permissions to write the keys and values we needed for file type association
        /// </summary>
        UnauthorizedAccess,

        /// <summary>
        /// An exception was thrown and caught in an unknown spot
        /// </summary>
        UnhandledException,

        /// <summary>
        /// A maliciously or otherwise corrupted registry key existed that could not be safely deleted
        /// </summary>
        CorruptGuid,

        /// <summary>
        /// We were unable to notify the shell of a filetype change
        /// </summary>
        UnableToNotifyShell
    }
}
