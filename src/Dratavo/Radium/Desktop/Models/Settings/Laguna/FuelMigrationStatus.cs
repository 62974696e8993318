namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    /// <summary>
    /// Unchecked is 0, the default before any check. The values after MigrationSuccess are the
    /// terminal error states.
    /// </summary>
    public enum FuelMigrationStatus
    {
        /// <summary>
        /// Migration checks have not been done yet.
        /// </summary>
        Unchecked = 0,
        /// <summary>
        /// The Twitch launcher was not found.
        /// </summary>
        LauncherNotFound,
        /// <summary>
        /// The Twitch launcher was found, and there are games that need to be imported.
        /// Display to the user that we can migrate.
        /// </summary>
        NeedsMigration,
        /// <summary>
        /// User has triggered migration, and it is in progress.
        /// </summary>
        MigrationInProgress,
        /// <summary>
        /// Migration happened successfully. 
        /// </summary>
        MigrationSuccess,
        /// <summary>
        /// Migration was cancelled due to a general failure. A message has been logged, but nothing
        /// specific to the case was detected.
        /// </summary>
        MigrationErredGeneralFailure,
        /// <summary>
        /// Migration was cancelled due to user denial of Fuel's Launching (UAC Prompt Denied)
        /// </summary>
        MigrationErredUacDenial,
        /// <summary>
        /// Migration was cancelled by the user (Click 'Cancel', etc.)
        /// </summary>
        MigrationErredCancelled,
        /// <summary>
        /// Migration was cancelled because we timed out. This is unlikely to happen.
        /// </summary>
        MigrationErredTimeout,
        /// <summary>
        /// Migration was cancelled because TSA failed to uninstall the game when we called --silent-uninstall.
        /// </summary>
        MigrationErredUninstallFailure,
        /// <summary>
        /// Migration was cancelled because the game that was imported was invalid.
        /// </summary>
        MigrationErredGameFailure,
    }
}
