/*
 * Request payload pairing an instance GUID string and an integer AddonId with a ShouldEnable flag.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class UpdateMinecraftInstalledAddonEnabledRequest : DesktopServiceRequest
	{
		public string MinecraftInstanceGuid { get; set; }

		public int AddonId { get; set; }

		public bool ShouldEnable { get; set; }
	}
}
