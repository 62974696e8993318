/*
 * Request payload carrying the GUID string of one Minecraft instance.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetMinecraftInstanceUnknownModsRequest : DesktopServiceRequest
	{
		public string MinecraftInstanceGuid { get; set; }
	}
}
