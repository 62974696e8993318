/*
 * Outcome of a folder validity check: Valid, Unknown, or a specific reason such as low disk space
 * or missing write permission.
 */
namespace Dratavo.Domain.Minecraft.Launcher
{
	public enum MinecraftLauncherFolderValidityCode
	{
		Unknown,
		Valid,
		InvalidRootDrive,
		InvalidHasUnicodeChars,
		InvalidBadPathChars,
		InvalidOneDrive,
		InvalidVanillaMinecraftPath,
		InvalidAppInstallPath,
		LowDiskSpace,
		NoWritePermissions
	}
}
