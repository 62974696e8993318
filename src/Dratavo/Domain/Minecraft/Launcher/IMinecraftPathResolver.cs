/*
 * Gives the default Minecraft root folder path.
 */
namespace Dratavo.Domain.Minecraft.Launcher
{
	public interface IMinecraftPathResolver
	{
		string GetDefaultMinecraftRoot();
	}
}
