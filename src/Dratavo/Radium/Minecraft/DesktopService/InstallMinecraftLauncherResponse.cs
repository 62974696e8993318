/*
 * Response type with no members beyond those inherited from DesktopServiceResponse.
 */
using Dratavo.Radium.DesktopService.Framework;
using Dratavo.Radium.Minecraft.DesktopService.Models;

namespace Dratavo.Radium.Minecraft.DesktopService
{
    public class InstallMinecraftLauncherResponse: DesktopServiceResponse
    {

    }
}
