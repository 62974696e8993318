/*
 * Request payload pairing a Minecraft instance GUID string with a Name string.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class DeleteMinecraftUnknownModRequest : DesktopServiceRequest
	{
		public string MinecraftInstanceGuid { get; set; }

		public string Name { get; set; }
	}
}
