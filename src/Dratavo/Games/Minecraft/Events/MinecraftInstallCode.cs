/*
 * Lists the outcomes of a launcher install with explicit values. Failures run from 0 to 10, then
 * come GeneralFailure 99, Success 100 and NotEnoughSpaceOnTheDisk 101, so a code cannot be judged
 * as a failure by being below Success.
 */
namespace Dratavo.Games.Minecraft.Events
{
    public enum MinecraftInstallCode
    {
        AccessDenied = 0,
        DirectoryCreationError = 1,
        ManifestDownloadError = 2,
        ManifestFormatError = 3,
        InvalidLocationError = 4,
        ZipExtractError = 5,
        LauncherMetadataError = 6,
        InvalidOneDrive = 7,
        LowDiskSpace = 8,
        JavaInstallFailed = 9,
        LauncherDownloadError = 10,
        GeneralFailure = 99,
        Success = 100,
        NotEnoughSpaceOnTheDisk = 101,
    }
}
