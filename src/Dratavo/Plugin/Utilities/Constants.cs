using System.IO;

namespace Dratavo.Plugin.Utilities
{
    internal class Constants
    {
        /// <summary>
        /// Format mask whose {0} is the root directory. For example, with root "C:\Data" on Windows
        /// it gives "C:\Data\landezo".
        /// </summary>
        public static readonly string LandezoFolderNameRootDirectoryMask = $"{{0}}{Path.DirectorySeparatorChar}landezo";
    }
}
