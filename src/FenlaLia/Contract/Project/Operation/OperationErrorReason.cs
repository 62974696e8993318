/*
 * Lists why a project operation failed as integer codes grouped into numbered ranges, where a
 * member without a value takes the previous value plus one.
 */
namespace FenlaLia.Contract.Project.Operation
{
    /// <summary>
    /// Describes why a project operation resulted in an error
    /// </summary>
    public enum OperationErrorReason
    {
        /// <summary>
        /// Zero, so an unset field reads as no error.
        /// </summary>
        NoError = 0,
        /// <summary>
        /// Implicit values follow zero: General is 1, up to FailedDownloadingForgeModloader at 5.
        /// </summary>
        General,
        Permissions,
        IOException,
        GameInstanceNotFound,
        FailedDownloadingForgeModloader,
        MinecraftChildAddonNotFound = 50,
        /// <summary>
        /// The Minecraft codes from here are set explicitly, 70 through 79.
        /// </summary>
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
        /// <summary>
        /// Restarts at 90, so the implicit members below run up to FailedToInstallModpack at 101.
        /// </summary>
        AddonSyncAlreadyRunning = 90,
        AddonSyncNotReady,
        AddonSyncGeneralError,
        FileAccessDenied,
        NetworkIssue,
        SMAPINotFound,
        ForgeModloaderInstallationFailed,
        NotEnoughSpaceOnTheDisk,
        ModFileIntegrityCheckFailed,
        UnableToRollBackUpdate,
        MissingDependencyFiles,
        FailedToInstallModpack
    }
}
