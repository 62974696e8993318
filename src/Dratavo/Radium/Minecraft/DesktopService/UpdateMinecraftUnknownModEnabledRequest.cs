/*
 * Request payload naming one entry by Name within an instance GUID, plus a ShouldEnable flag.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class UpdateMinecraftUnknownModEnabledRequest : DesktopServiceRequest
	{
		public string MinecraftInstanceGuid { get; set; }
		
		public string Name { get; set; }
		
		public bool ShouldEnable { get; set; }
	}
}
