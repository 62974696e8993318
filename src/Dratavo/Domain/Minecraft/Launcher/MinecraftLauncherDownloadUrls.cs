/*
 * Two download URLs for one platform: a primary one and a fallback.
 */
namespace Dratavo.Domain.Minecraft.Launcher
{
    public class MinecraftLauncherDownloadUrls
    {
        public string PrimaryUrl { get; set; }
        public string FallbackUrl { get; set; }
    }
}
