/*
 * Explicit reason codes for an installed mod change, from Initialized 0 to LockedStateChanged 26;
 * 19 is skipped, so there are 26 members even though the highest value is 26.
 */
namespace Dratavo.Domain.Projects
{
    public enum InstalledModChangedReason
    {
        Initialized = 0,
        ScanResult = 1,
        Installed = 2,
        Uninstalled = 3,
        Refreshed = 4,
        Updated = 5,
        UpdateFilenameOnDisk = 6,
        UpdateIsEnabled = 7,
        UpdateInstalledFile = 8,
        UpdateLatestFile = 9,
        UpdatePreferenceReleaseType = 10,
        UpdatePreferenceAlternateFile = 11,
        UpdatePreferenceAutoInstallUpdates = 12,
        UpdatePreferenceIsIgnored = 13,
        UpdateIsWorkingCopy = 14,
        UpdateIsModified = 15,
        UpdateIsFuzzyMatch = 16,
        AddonTaskComplete = 17,
        DefaultPreferenceAutoInstallUpdatesChanged = 18,
        /// <summary>
        /// Numbering resumes at 20 after 18, and no member has the value 19.
        /// </summary>
        DefaultPreferenceDeleteSavedVariablesChanged = 20,
        DefaultPreferenceDeleteOrphanedDependenciesChanged = 21,
        DefaultPreferencePreferenceAlternateFileChanged = 22,
        DefaultPreferencePreferenceReleaseTypeChanged = 23,
        GroupIdChanged = 24,
        FilePathsChanged = 25,
        LockedStateChanged = 26
    }
}
