/*
 * Response type adding no members to DesktopServiceResponse.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class StartMinecraftInstanceTaskResponse: DesktopServiceResponse
	{
	}
}
