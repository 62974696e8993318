using JetBrains.Annotations;

namespace Dratavo.Radium.DesktopService.Features.Mods.Events
{
    /// <summary>
    /// Represents the reason for the "InstalledAddonsChanged" event.
    /// </summary>
    public enum InstalledAddonsChangedReason
    {
        /// <summary>
        /// Values follow declaration order from zero, so inserting a member shifts all later
        /// values. OnAddonInstanceUpdated takes these as params, so several reasons can accompany
        /// one update.
        /// </summary>
        Initialized,
        ScanResult,
        Installed,
        Uninstalled,
        Refreshed,
        Updated,
        UpdateFilenameOnDisk,

        /// <summary>
        /// this represents a change in the enabled property of the installed addon.
        /// </summary>
        UpdateIsEnabled,

        /// <summary>
        /// this represents a change in the current AddonFile property of the installed addon.
        /// </summary>
        UpdateInstalledFile,

        /// <summary>
        /// this represents a change in the online AddonFile property of the installed addon.
        /// </summary>
        UpdateLatestFile,

        /// <summary>
        /// this represents a change in the release preference for the installed addon.
        /// </summary>
        UpdatePreferenceReleaseType,


        /// <summary>
        /// this represents a change in the alternate file preference for the installed addon.
        /// </summary>
        UpdatePreferenceAlternateFile,

        /// <summary>
        /// this represents a change in the update preferences for the installed addon.
        /// </summary>
        UpdatePreferenceAutoInstallUpdates,


        /// <summary>
        /// Further per-addon changes, like the Update members above.
        /// </summary>
        UpdatePreferenceIsIgnored,
        UpdateIsWorkingCopy,
        UpdateIsModified,
        UpdateIsFuzzyMatch,
        AddonTaskComplete,

        /// <summary>
        /// Default preference changes, which apply beyond a single addon's own setting.
        /// </summary>
        DefaultPreferenceAutoInstallUpdatesChanged,
        DefaultPreferenceProcessFileCommandsChanged,
        DefaultPreferenceDeleteSavedVariablesChanged,
        DefaultPreferenceQuickDeleteLibrariesChanged,
        DefaultPreferencePreferenceAlternateFileChanged,
        DefaultPreferencePreferenceReleaseTypeChanged

    }
}
