namespace Dratavo.Domain.ModSync
{
    /// <summary>
    /// The type of sync operation to take on a file.
    /// </summary>
    public enum SyncTransactionType
    {
        /// <summary>
        /// Add a new addon and its files.
        /// </summary>
        Install,

        /// <summary>
        /// Remove an addon and its files.
        /// </summary>
        Delete,

        /// <summary>
        /// Replace an existing addon with a newer version of it.
        /// </summary>
        Update,
    }
}
