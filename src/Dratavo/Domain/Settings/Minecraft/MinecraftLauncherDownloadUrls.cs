/*
 * Primary and fallback download URLs for one platform's launcher.
 */
namespace Dratavo.Domain.Settings.Minecraft
{
    public class MinecraftLauncherDownloadUrls
    {
        public string PrimaryUrl { get; set; }
        public string FallbackUrl { get; set; }
    }
}
