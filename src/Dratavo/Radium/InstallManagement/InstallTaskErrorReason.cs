/*
 * Error codes carried on install tokens. The tracker casts the token's ErrorReason into this enum,
 * so values keep their numbers across that cast. Numbering is grouped with gaps (0–5, 50, 70–79,
 * 90–99), so new members need explicit values, and an existing number must not be changed. NoError
 * is zero, which is also the default for an unset field.
 */
namespace Dratavo.Radium.InstallManagement
{
    /// <summary>
    /// Generic error reasons for install task failure that can be
    /// mapped to customer-meaningful text.
    /// </summary>
    public enum InstallTaskErrorReason : int
    {
        NoError = 0,
        General = 1,
        Permissions = 2,
        IOException = 3,
        GameInstanceNotFound = 4,
        FailedDownloadingForgeModloader = 5,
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
        AddonSyncAlreadyRunning = 90,
        AddonSyncNotReady = 91,
        AddonSyncGeneralError = 92,
        FileAccessDenied = 93,
        NetworkIssue = 94,
        SMAPINotFound = 95,
        ForgeModloaderInstallationFailed = 96,
        NotEnoughSpaceOnTheDisk = 97,
        ModFileIntegrityCheckFailed = 98,
        UnableToRollBackUpdate = 99
    }
}
