/*
 * Maps a mod loader version to its contract model, returning null for null input and passing the
 * loader Type as an int.
 */
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Minecraft.ModLoader;

public static class ModloaderExtensions
{
	public static MinecraftModloaderVersionModel ToMinecraftModloaderVersionModel(this MinecraftModLoaderVersion modloader)
	{
		return (modloader != null) ? new MinecraftModloaderVersionModel(modloader.Name, modloader.Latest, modloader.Recommended, modloader.MinecraftVersion, (int)modloader.Type) : null;
	}
}
