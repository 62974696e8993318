/*
 * Source of a Minecraft memory setting: app settings, custom or recommended.
 */
namespace Dratavo.Domain.Minecraft.Launcher
{
	public enum MinecraftMemoryAllocatedType
	{
		AppSettings,
		Custom,
		Recommended
	}
}
