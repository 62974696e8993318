/*
 * Request payload carrying one instance GUID string for an export-tree lookup.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetMinecraftExportTreeRequest : DesktopServiceRequest
	{
		public string MinecraftInstanceGuid { get; set; }
	}
}
