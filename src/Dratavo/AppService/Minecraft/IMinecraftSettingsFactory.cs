/*
 * Creates a MinecraftSettings object whenever a caller asks for one.
 */
using Dratavo.Domain.Settings.Minecraft;

namespace Dratavo.AppService.Minecraft
{
	public interface IMinecraftSettingsFactory
	{
		MinecraftSettings Create();
	}
}
