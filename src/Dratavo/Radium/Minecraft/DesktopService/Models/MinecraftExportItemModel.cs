using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService.Models
{
    /// <summary>
    /// One file or folder of an instance's export tree as sent to the interface (the desktop
    /// service form of Desktop.Models.MinecraftExportItemInfo).
    /// </summary>
    public class MinecraftExportItemModel : IDesktopServiceModel
    {
        public string Name { get; private set; }

        public string Path { get; private set; }

        public bool IsDisabled { get; private set; }

        public bool? IsSelected { get; set; }

        public bool IsValid { get; private set; }

        public MinecraftExportItemModel[] Children { get; set; }

        public MinecraftExportItemModel(string name, string path, bool? isSelected, bool isDisabled, bool isValid, MinecraftExportItemModel[] children)
        {
            Name = name;
            Path = path;
            IsSelected = isSelected;
            IsDisabled = isDisabled;
            IsValid = isValid;
            Children = children;
        }
    }
}
