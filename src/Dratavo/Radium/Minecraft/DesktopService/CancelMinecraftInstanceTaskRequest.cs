/*
 * Request payload carrying a single Minecraft instance GUID, kept as a plain string.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class CancelMinecraftInstanceTaskRequest : DesktopServiceRequest
	{
		public string MinecraftInstanceGuid { get; set; }		
	}
}
