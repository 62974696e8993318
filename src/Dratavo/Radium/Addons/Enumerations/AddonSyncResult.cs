namespace Dratavo.Radium.Addons.Enumerations
{
    /// <summary>
    /// Result from syncing the addonGroups. Successful = synced, NotReady = not authenticated or other state,
    /// HasPendingTransactions = pending transactions must be applied first, UnhandledException = uncaught
    /// internal exception occurred.
    /// </summary>
    public enum AddonSyncResult
    {
        /// <summary>
        /// Successfully synced response and retained any pending write transactions.
        /// </summary>
        Successful = 1,
        /// <summary>
        /// Should not sync at this time, otherwise we have unapplied updates or authentication issues.
        /// </summary>
        NotReady = 2,
        /// <summary>
        /// Not allowed to sync due to pending write transactions.
        /// </summary>
        HasPendingTransactions = 3,
        /// <summary>
        /// An internal 'unhandled' exception occurred.
        /// </summary>
        UnhandledException = 4
    }
}
