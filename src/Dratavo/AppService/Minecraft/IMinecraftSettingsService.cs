/*
 * Applies the given MinecraftSettings onto the stored Minecraft settings.
 */
using Dratavo.Domain.Settings.Minecraft;

namespace Dratavo.AppService.Minecraft
{
	public interface IMinecraftSettingsService
	{
		void CreateOrUpdate(MinecraftSettings settings);
	}
}
