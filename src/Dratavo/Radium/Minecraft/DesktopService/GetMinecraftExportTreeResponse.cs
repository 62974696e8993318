/*
 * Response payload holding the root node, the same model type that GetMinecraftExportTree returns.
 */
using Dratavo.Radium.DesktopService.Framework;
using Dratavo.Radium.Minecraft.DesktopService.Models;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetMinecraftExportTreeResponse : DesktopServiceResponse
	{
		public MinecraftExportItemModel RootNode { get; set; }
	}
}
