/*
 * Mod loader kinds, where Any is 0 and the rest count from 1.
 */
namespace Dratavo.Domain.Minecraft.ModLoader
{
	public enum ModLoaderType
	{
		Any = 0,
		Forge = 1,
		Cauldron = 2,
		LiteLoader = 3,
		Fabric = 4,
		Quilt = 5,
		NeoForge = 6,
		Cleanroom = 7
	}
}
