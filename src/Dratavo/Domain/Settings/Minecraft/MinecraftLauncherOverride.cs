namespace Dratavo.Domain.Settings.Minecraft
{
    /// <summary>
    /// Launcher download URLs per platform; a null platform gives no override.
    /// </summary>
    public class MinecraftLauncherOverride
    {
        /// <summary>
        /// The minecraft launcher download urls for Windows
        /// </summary>
        public MinecraftLauncherDownloadUrls Windows { get; set; }

        /// <summary>
        /// The minecraft launcher download urls for Mac
        /// </summary>
        public MinecraftLauncherDownloadUrls Mac { get; set; }

        /// <summary>
        /// The minecraft launcher download urls for Linux
        /// </summary>
        public MinecraftLauncherDownloadUrls Linux { get; set; }
    }
}
