/*
 * Response payload wrapping a MinecraftInstanceModel array like those the utility's instance
 * queries return, which can be null.
 */
using Dratavo.Radium.DesktopService.Framework;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using FenlaLia.Contract.Modpack;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetMinecraftInstancesResponse: DesktopServiceResponse
	{
		public MinecraftInstanceModel[] MinecraftInstances { get; set; }
	}
}
