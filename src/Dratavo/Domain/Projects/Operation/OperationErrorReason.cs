/*
 * Numeric codes for why an operation failed, in three groups: general failures, Minecraft game and
 * launch problems, and addon or modpack installation and import problems. Every member has an
 * explicit number, so adding one cannot shift the others.
 */
namespace Dratavo.Domain.Projects.Operation
{
    /// <summary>
    /// Groups use fixed ranges: 0 to 5 general, 50 to 79 game, 90 to 101 addon install. Keep new
    /// values inside their own range.
    /// </summary>
    public enum OperationErrorReason
    {
        /// <summary>
        /// NoError is zero, so an unset or default reason reads as no error rather than General.
        /// </summary>
        NoError = 0,

        General = 1,

        Permissions = 2,

        IOException = 3,

        GameInstanceNotFound = 4,

        FailedDownloadingForgeModloader = 5,

        #region Minecraft

        /// <summary>
        /// Codes 51 to 69 are unassigned, so this group jumps from 50 to 70.
        /// </summary>
        MinecraftChildAddonNotFound = 50,

        MinecraftErrorJavaNotInstalled = 70,

        MinecraftErrorJavaInstallFailed = 71,

        MinecraftErrorGameProcessNotFound = 72,

        CannotVerifyMinecraftVersion = 73,

        MinecraftErrorGameProcessAlreadyRunning = 74,

        RepairInstallationErrorGameProcessAlreadyRunning = 75,

        MinecraftErrorCmdHookDetected = 76,

        MinecraftErrorRepairInstallationFailed = 77,

        MinecraftImportInvalidFile = 78,

        MinecraftUnsupportedModLoader = 79,
        // Launch failures that Dratavo.AppService MinecraftAppService reports.
        JavaTooLargeFor32Bit = 80,
        IncompatibleOperatingSystem = 81,
        FilesPlacedInCloudStorageEnvironment = 82,

        #endregion

        #region Addon Installation

        /// <summary>
        /// Codes 83 to 89 are unused between the two groups.
        /// </summary>
        AddonSyncAlreadyRunning = 90,

        AddonSyncNotReady = 91,

        AddonSyncGeneralError = 92,

        FileAccessDenied = 93,

        NetworkIssue = 94,

        SMAPINotFound = 95,

        ForgeModloaderInstallationFailed = 96,
        
        NotEnoughSpaceOnTheDisk = 97,
        
        /// <summary>
        /// This 98 is unrelated to OperationCompletionReason.AppShutdown, which has the same
        /// number.
        /// </summary>
        ModFileIntegrityCheckFailed = 98,

        UnableToRollBackUpdate = 99,

        MissingDependencyFiles = 100,

        FailedToInstallModpack = 101,
        // Modpack import refusals that Dratavo.TechService ModpackInstanceService reports.
        SatisfySubscriptionRequired = 102,
        ModpackExpired = 103,
        /// <summary>
        /// This is an error reason, separate from OperationCompletionReason.Cancelled at 99.
        /// </summary>
        Canceled = 104,

        #endregion
    }
}
