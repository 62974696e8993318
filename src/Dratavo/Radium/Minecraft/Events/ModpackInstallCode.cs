/*
 * Result codes for modpack installs: the unnumbered failures count up from 0, so a default value
 * means UnableToBackup rather than Success. GeneralFailure is 99 and Success is 100.
 */
namespace Dratavo.Radium.Minecraft.Events
{
    public enum ModpackInstallCode
    {
        //Installation
        UnableToBackup,
        UnableToDeleteOldInstallConfigs,
        UnableToRetrieveAddonFile,
        DownloadURLNotAvailable,
        UnableToRollBackUpdate,
        FilesWereLocked,
        DuplicateKey,
        LowDiskSpace,
        CannotFindChildAddon,
        CannotFindChildAddonFile,

        //Other
        GeneralFailure = 99,
        Success = 100
    }
}
