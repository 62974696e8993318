/*
 * Response payload returning an array of MinecraftUnknownModModel entries; the array stays null if
 * never set.
 */
using Dratavo.Radium.DesktopService.Framework;
using Dratavo.Radium.Minecraft.DesktopService.Models;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetMinecraftInstanceUnknownModsResponse : DesktopServiceResponse
	{
		public MinecraftUnknownModModel[] UnknownMods { get; set; }
	}
}
