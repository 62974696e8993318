namespace Dratavo.Domain.ModSync
{
    /// <summary>
    /// Returns the status of the attempt to save the sync transaction history.
    /// </summary>
    public enum SaveSyncTransactionsStatus
    {
        /// <summary>
        /// Successfully saved the sync transaction history.
        /// </summary>
        Success,

        /// <summary>
        /// An unknown exception was thrown trying to save the sync transaction history.
        /// </summary>
        UnknownException,

        /// <summary>
        /// The group could not be found.
        /// </summary>
        GroupNotFound,
    }
}
