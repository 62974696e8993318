/*
 * Request payload pairing an instance GUID string with a modloader version string.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class UpdateMinecraftInstanceModloaderRequest : DesktopServiceRequest
	{
		public string MinecraftInstanceGuid { get; set; }

		public string ModloaderVersionString { get; set; }
	}
}
