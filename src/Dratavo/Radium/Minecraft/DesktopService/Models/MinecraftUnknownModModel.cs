/*
 * Holds one mod-list entry for the desktop service: display name, file name, name on disk, install
 * path and enabled state, with the author always reported as "Unknown".
 */
using Dratavo.Radium.DesktopService.Features.Mods.Interfaces;
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService.Models
{
    public class MinecraftUnknownModModel : IDesktopServiceModel, IModlistItem
    {
        public string Name { get; private set; }
        public string FileName { get; private set; }
        public string FileNameOnDisk { get; private set; }
        /// <summary>
        /// This is the only property with a public setter, so the install path can change after
        /// construction while every other value stays as the constructor set it.
        /// </summary>
        public string InstallPath { get; set; }
        public string PrimaryAuthor { get { return "Unknown"; } }
        public bool IsEnabled { get; private set; }

        public MinecraftUnknownModModel(string name, string filename, string fileNameOnDisk, string installPath, bool isEnabled)
        {
            Name = name;
            FileName = filename;
            FileNameOnDisk = fileNameOnDisk;
            InstallPath = installPath;
            IsEnabled = isEnabled;

        }
    }
}
