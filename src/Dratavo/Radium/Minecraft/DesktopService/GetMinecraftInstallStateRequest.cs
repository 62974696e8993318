/*
 * Request payload with no fields of its own, so only its type tells requests apart.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetMinecraftInstallStateRequest : DesktopServiceRequest
	{
		public GetMinecraftInstallStateRequest()
		{
		}
	}
} //end namespace Dratavo.Radium.Minecraft.DesktopService
