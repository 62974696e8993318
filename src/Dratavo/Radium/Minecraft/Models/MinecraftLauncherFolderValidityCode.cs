/*
 * Results of checking a launcher folder: Unknown is 0 and the default, Valid is 1, and each later
 * code names one reason a folder is rejected.
 */
namespace Dratavo.Radium.Minecraft.Models
{
    public enum MinecraftLauncherFolderValidityCode
    {
        Unknown,
        Valid,
        InvalidRootDrive,
        InvalidHasUnicodeChars,
        InvalidBadPathChars,
        InvalidDesktopFolder,
        InvalidOneDrive,
        InvalidVanillaMinecraftPath,
        LowDiskSpace,
        NoWritePermissions,
    }
}
