/*
 * Holds a launcher override URL and its size as a 64-bit number.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft
{
    public class MinecraftLauncherOverride
    {
        #region Props

        public string Url { get; set; }

        public long Size { get; set; }

        #endregion
    }
}
