/*
 * Installer methods for mod loaders, numbered from 1.
 */
namespace Dratavo.Domain.Minecraft.ModLoader
{
	public enum ModLoaderInstallMethod
	{
		ForgeInstaller = 1,
		ForgeJarInstall = 2,
		ForgeInstaller_v2 = 3,
		FabricInstaller = 4,
		QuiltInstaller = 5,
		NeoForgeInstaller = 6
	}
}
