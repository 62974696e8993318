/*
 * Lists the outcomes of a modpack import with explicit values: failures 1 to 11, GeneralFailure 99
 * and Success 100. No member has the value 0, so default(ModpackImportCode) matches no named
 * outcome.
 */
namespace Dratavo.Games.Minecraft.Events
{
    public enum ModpackImportCode
    {
        CannotCreateGameInstance = 1,
        InvalidImportFile = 2,
        UnsupportedImportModloader = 3,
        FailedDownloadingForgeModloader = 4,
        NotEnoughSpaceOnTheDisk = 5,
        MissingDependencyFiles = 6,
        // Import refusals that Dratavo.TechService ModpackInstanceService turns into operation error reasons.
        DependencyMissingLicenseKey = 7,
        ModpackExpired = 8,
        MissingZipFile = 9,
        InstanceAlreadyExists = 10,
        UnavailableFile = 11,
        GeneralFailure = 99,
        Success = 100,
    }
}
