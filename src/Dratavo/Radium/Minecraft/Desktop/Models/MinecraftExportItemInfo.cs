/*
 * Describes one node in a tree of items that can be exported, with its name, path, flags and child
 * nodes. IsSelected is nullable, so it can also hold a third, undecided state. IsSelected and
 * Children stay settable after construction, while the other values are fixed.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Addons;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
    public class MinecraftExportItemInfo : IDesktopAdapterModel
    {
        public string Name { get; private set; }

        public string Path { get; private set; }

        public bool IsDisabled { get; private set; }

        public bool? IsSelected { get; set; }

        public bool IsValid { get; private set; }

        public MinecraftExportItemInfo[] Children { get; set; }

        /// <summary>
        /// Note the argument order: isSelected comes before isDisabled, unlike the property order.
        /// </summary>
        public MinecraftExportItemInfo(string name, string path, bool? isSelected, bool isDisabled, bool isValid, MinecraftExportItemInfo[] children)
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
