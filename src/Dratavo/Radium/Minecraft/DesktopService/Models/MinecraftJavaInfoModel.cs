using Dratavo.Games.Minecraft.Models;
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService.Models
{
    /// <summary>
    /// One detected Java installation as sent to the interface (the desktop service form of
    /// Desktop.Models.MinecraftJavaInfo).
    /// </summary>
    public class MinecraftJavaInfoModel : IDesktopServiceModel
    {
        public string DisplayVersion { get; private set; }

        public string Path { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// Position of this installation among those found in one detection pass.
        /// </summary>
        public int SortIndex { get; private set; }

        public MinecraftJavaInfoModel(JavaInfo javaInfo, int sortIndex)
        {
            DisplayVersion = javaInfo.DisplayVersionString;
            Path = javaInfo.Path;
            Description = javaInfo.Path;
            SortIndex = sortIndex;
        }
    }
}
