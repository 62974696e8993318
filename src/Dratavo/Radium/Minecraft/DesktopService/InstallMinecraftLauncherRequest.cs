/*
 * Request payload with an install root path and a RunAsync flag, false by default.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class InstallMinecraftLauncherRequest : DesktopServiceRequest
	{
		public bool RunAsync { get; set; }

		public string InstallRoot { get; set; }
	}
}
