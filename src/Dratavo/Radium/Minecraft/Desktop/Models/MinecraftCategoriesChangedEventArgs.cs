/*
 * Event data that pairs the reason for a category change with the affected categories. Both values
 * are set once in the constructor and are read-only afterwards.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Addons;
using System;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
    public class MinecraftCategoriesChangedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public MinecraftCategoriesChangedReason Reason { get; private set; }

        public AddonCategoryInfo[] Categories { get; private set; }

        public MinecraftCategoriesChangedEventArgs(MinecraftCategoriesChangedReason reason, AddonCategoryInfo[] categories)
        {
            Reason = reason;
            // The array reference is stored as given, so later changes the caller makes to its
            // elements show through here.
            Categories = categories;
        }
    }
}
