namespace Dratavo.Radium.DesktopService.Features.Mods.Events
{
    /// <summary>
    /// Why a game instance change event was raised; one event may carry several reasons.
    /// </summary>
    public enum GameInstancesChangedReason
    {
        /// <summary>
        /// The instance repository has finished loading.
        /// </summary>
        Initialized,
        /// <summary>
        /// Raised when permissions on an instance change.
        /// </summary>
        PermissionsChanged,

        /// <summary>
        /// Occurs when a game instance is added to the database.
        /// </summary>
        AddedToDatabase,

        /// <summary>
        /// Occurs when a game instance is removed from the database.
        /// </summary>
        RemovedFromDatabase,

        /// <summary>
        /// Occurs when changes are saved to the database.
        /// </summary>
        Saved,

        /// <summary>
        /// Occurs when a game instance has changed validity from 'connected' to 'disconnected' (or the other way around).
        /// Connected means a valid, accessible directory exists.
        /// </summary>
        IsValidChanged,

        /// <summary>
        /// Occurs when the IsEnabled status changes.
        /// </summary>
        IsEnabledChanged,

        /// <summary>
        /// Occurs when the HasSufficientPermissionsForGame permissions check changes.
        /// </summary>
        HasSufficientPermissionsChanged,

        /// <summary>
        /// Occurs when sync settings have been changed.
        /// </summary>
        SyncSettingsChanged,

        /// <summary>
        /// Occurs when mod update counts have been changed.
        /// </summary>
        UpdateCountsChanged,

        /// <summary>
        /// Occurs when a game instance has started or stopped scanning.
        /// </summary>
        ScanningChanged,
    }
}
