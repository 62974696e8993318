/*
 * Request payload with the integer modpack project id that GetMinecraftInstancesByModpackId takes.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetMinecraftInstancesByModpackIdRequest: DesktopServiceRequest
	{
		public int ModpackProjectId { get; set; }
	}
}
