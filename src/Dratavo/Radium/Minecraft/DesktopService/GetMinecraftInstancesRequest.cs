/*
 * Request payload listing instance GUIDs as strings, the input GetMinecraftInstances filters on.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetMinecraftInstancesRequest : DesktopServiceRequest
	{
		public string[] Guids { get; set; }
	}
}
