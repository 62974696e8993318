/*
 * Explicit integer codes for a modpack install outcome: specific codes 1 through 8, GeneralFailure
 * 99 and Success 100.
 */
namespace Dratavo.Domain.Modpacks
{
    public enum ModpackInstallCode
    {
        CannotCreateModpackInstance = 1,
        InvalidImportFile = 2,
        NotEnoughSpaceOnTheDisk = 3,
        FilesWereLocked = 4,
        UnableToRetrieveAddonFile = 5,
        NoRunningModpackTasks = 6,
        ModpackVersionNotFound = 7,
        InvalidOperationId = 8,
        GeneralFailure = 99,
        Success = 100
    }
}
