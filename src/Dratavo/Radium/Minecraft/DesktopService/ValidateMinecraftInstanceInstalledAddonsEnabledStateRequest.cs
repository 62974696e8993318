/*
 * Request payload carrying one Minecraft instance GUID as a string.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class ValidateMinecraftInstanceInstalledAddonsEnabledStateRequest: DesktopServiceRequest
	{
		public string MinecraftInstanceGuid { get; set; }
	}
}
