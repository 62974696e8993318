/*
 * Holds the numeric game identifier and the registry key paths and value name the adapter reads to
 * find the install directory.
 */
namespace Dratavo.Games.Hytale
{
	internal class HytaleConstants
	{
		public static readonly int kHytaleGameID = 70216;
		public static readonly string kHytaleGamePathKeyName = "GameInstallPath";
		public static readonly string kHytaleCurrentUserRegistryKeyPath = @"HKEY_CURRENT_USER\Software\Hypixel Studios\Hytale";
		public static readonly string kHytaleLocalMachineRegistryKeyPath = @"HKEY_LOCAL_MACHINE\Software\Hypixel Studios\Hytale";
	}
}
