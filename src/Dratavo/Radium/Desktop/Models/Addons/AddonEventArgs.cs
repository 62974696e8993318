/*
 * Defines reason and status enums for addon, game and game instance events. They cover what
 * changed an addon list, how a sync, database load, scan or migration ended, why a CCIP install
 * was cancelled, and which install task progress field changed. No member has an explicit value,
 * so each enum numbers its members from zero in declaration order.
 */
namespace Dratavo.Radium.Desktop.Models.Addons
{
    // ==================================================

    public enum AddonInstancesChangedReason
    {
        Initialized,
        ScanResult,
        Installed,
        Uninstalled,
        Refreshed,
        Updated,
        UpdateFilenameOnDisk,
        UpdateIsEnabled,
        UpdateInstalledFile,
        UpdateLatestFile,
        UpdatePreferenceReleaseType,
        UpdatePreferenceAlternateFile,
        UpdatePreferenceAutoInstallUpdates,
        UpdatePreferenceIsIgnored,
        UpdateIsWorkingCopy,
        UpdateIsModified,
        UpdateIsFuzzyMatch,

        /// <summary>
        /// Has the value 17, because the seventeen members above run from 0 to 16. Inserting a
        /// member above it shifts this value and every later one, which matters wherever the number
        /// rather than the name is stored or sent.
        /// </summary>
        AddonTaskComplete,

        /// <summary>
        /// The six DefaultPreference members that follow take the values 18 to 23.
        /// </summary>
        DefaultPreferenceAutoInstallUpdatesChanged,
        DefaultPreferenceProcessFileCommandsChanged,
        DefaultPreferenceDeleteSavedVariablesChanged,
        DefaultPreferenceQuickDeleteLibrariesChanged,
        DefaultPreferencePreferenceAlternateFileChanged,
        DefaultPreferencePreferenceReleaseTypeChanged
    }

    // --------------------------------------------------

    public enum AddonSyncMethodResultType
    {
        /// <summary>
        /// Success is 0, so a default-initialized AddonSyncMethodResultType reads as Success.
        /// </summary>
        Success,
        Cancel,
        Warning,
        Failure,
    }

    // --------------------------------------------------

    public enum AddonDatabaseLoadCompletedEventReason
    {
        LoadedFromDisk,
        FullRefresh,
        PartialRefresh,
        Error
    }

    // --------------------------------------------------

    public enum GameInstanceScanCompletedReason
    {
        /// <summary>
        /// Success is 0 and therefore the default of an unassigned GameInstanceScanCompletedReason.
        /// </summary>
        Success,
        Error
    }

    // --------------------------------------------------

    public enum CCIPInstallCancelledReason
    {
        /// <summary>
        /// NoEnabledGameInstances is 0 and therefore the default of an unassigned value.
        /// </summary>
        NoEnabledGameInstances,
        PreferenceProcessFileCommandsFalse
    }

    // --------------------------------------------------

    public enum InstallTaskProgressReason
    {
        UdpateInstallTokenValue,
        UpdateInstallTokenStatusText,
        UpdateInstallTokenStatusTitle,
        UpdateInstallTokenProgress,
        UpdateInstallTokenIsActive,
        UpdateInstallTokenIsPending,
        UpdateInstallTokenIsCancellationRequested,
        /// <summary>
        /// Completed is 7 and Errored is 8, after the seven progress-field members that run from 0
        /// to 6.
        /// </summary>
        Completed,
        Errored
    }

    // --------------------------------------------------

    public enum GamesChangedReason
    {
        Added,
        Removed
    }

    // --------------------------------------------------

    public enum GameInstancesChangedReason
    {
        /// <summary>
        /// Initialized is 0, and the remaining members run to SyncSettingsChanged at 8.
        /// </summary>
        Initialized,
        PermissionsChanged,
        AddedToDatabase,
        RemovedFromDatabase,
        Saved,
        IsValidChanged,
        IsEnabledChanged,
        HasSufficientPermissionsChanged,
        SyncSettingsChanged
    }

    // --------------------------------------------------

    public enum AddonMigrationCompleteStatus
    {
        /// <summary>
        /// MigrationSuccessful is 0, so an unassigned AddonMigrationCompleteStatus reads as a
        /// success.
        /// </summary>
        MigrationSuccessful,
        AlreadyMigrated,
        V5NotFound,
        MigrationFailed
    }


    // ==================================================
}
