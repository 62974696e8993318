/*
 * Response payload pairing an IsInstalled flag with two root paths, MinecraftRoot and
 * InstanceRoot; both strings stay null until assigned.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetMinecraftInstallStateResponse : DesktopServiceResponse
	{
		public bool IsInstalled { get; set; }

		public string MinecraftRoot { get; set; }

		public string InstanceRoot { get; set; }

		public GetMinecraftInstallStateResponse()
		{
		}
	}
} //end namespace Dratavo.Radium.Minecraft.DesktopService
