/*
 * Groups launcher download URL pairs per operating system: Windows, Mac and Linux.
 */
namespace Dratavo.Domain.Minecraft.Launcher
{
    public class MinecraftLauncherOverride
    {
        public MinecraftLauncherDownloadUrls Windows { get; set; }
        public MinecraftLauncherDownloadUrls Mac { get; set; }
        public MinecraftLauncherDownloadUrls Linux { get; set; }
    }
}
