/*
 * Orders mod loader entries by game version first and then by their own version, sending both
 * comparisons through VersionComparer. VersionComparer puts a null version before any other and
 * returns 0 only for equal versions.
 */
using Dratavo.Minecraft.Models;
using Dratavo.Radium.Minecraft.Desktop.Utility;
using System;
using System.Collections.Generic;

namespace Dratavo.Radium.Minecraft.Desktop.Adapters
{
    public class ModloaderComparer : IComparer<MinecraftModLoaderIndex>
    {
        public static ModloaderComparer Default = new ModloaderComparer();

        public int Compare(MinecraftModLoaderIndex x, MinecraftModLoaderIndex y)
        {
            if (x.GameVersion != y.GameVersion)
            {
                // Game version strings are parsed only when they differ, so each must then be a
                // valid System.Version string; for example "1.12.2" sorts before "1.16".
                int comparison = VersionComparer.Default.Compare(new Version(x.GameVersion), new Version(y.GameVersion));
                if (comparison != 0)
                    return comparison;
            }

            if (x.Name == y.Name)
                return 0;
            // Entries with the same game version but no Name sort first, so ToVersion is never
            // reached for them.
            if (x.Name == null)
                return -1;
            if (y.Name == null)
                return 1;
            return VersionComparer.Default.Compare(x.ToVersion(), y.ToVersion());
        }
    }

    public class VersionComparer : IComparer<Version>
    {
        public static VersionComparer Default = new VersionComparer();

        public int Compare(Version x, Version y)
        {
            // Version's == operator compares by value, so two equal versions, or two nulls, return
            // 0 here.
            if (x == y)
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;
            if (x < y)
                return -1;
            return 1;
        }
    }
}
