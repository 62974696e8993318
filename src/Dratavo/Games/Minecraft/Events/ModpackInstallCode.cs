/*
 * Lists the outcomes of a modpack install: failures 0 to 9, GeneralFailure 99 and Success 100.
 * UnableToBackup is 0, so default(ModpackInstallCode) is that failure.
 */
namespace Dratavo.Games.Minecraft.Events
{
    public enum ModpackInstallCode
    {
        UnableToBackup = 0,
        UnableToDeleteOldInstallConfigs = 1,
        UnableToRetrieveAddonFile = 2,
        DownloadURLNotAvailable = 3,
        UnableToRollBackUpdate = 4,
        FilesWereLocked = 5,
        DuplicateKey = 6,
        LowDiskSpace = 7,
        CannotFindChildAddon = 8,
        MissingDependencyFiles = 9,
        GeneralFailure = 99,
        Success = 100,
    }
}
