/*
 * Works out which world folders a modpack touches. PackedWorlds pairs each folder under the
 * overrides "saves" directory with the same-named folder in the instance's saves directory.
 * InOverrides keeps the pairs whose destination already exists; AddedByOverrides returns the names
 * of those that do not. WrittenBy maps module paths to top-level world folders that exist in saves
 * and were not added by the overrides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.Games.Minecraft.Installers
{
    public static class ExistingWorlds
    {
        static readonly char[] kPathSeparators = { '/', '\\' };
        static readonly char[] kReservedCharacters = { '<', '>', ':', '"', '|', '?', '*' };

        public static bool IsWorld(Domain.Games.CategorySection categorySection)
        {
            // A null section or path gives false, and the match ignores case.
            return string.Equals(categorySection?.Path, "saves", StringComparison.OrdinalIgnoreCase);
        }

        public static IReadOnlyList<(DirectoryInfo Destination, DirectoryInfo Packed)> InOverrides(
            DirectoryInfo overridesDirectory,
            DirectoryInfo savesDirectory)
        {
            return PackedWorlds(overridesDirectory, savesDirectory)
                .Where(world => world.Destination.Exists)
                .ToArray();
        }

        public static IReadOnlyList<string> AddedByOverrides(DirectoryInfo overridesDirectory, DirectoryInfo savesDirectory)
        {
            return PackedWorlds(overridesDirectory, savesDirectory)
                .Where(world => !world.Destination.Exists)
                .Select(world => world.Packed.Name)
                .ToArray();
        }

        public static IReadOnlyList<DirectoryInfo> WrittenBy(
            IEnumerable<string> moduleNames,
            DirectoryInfo savesDirectory,
            IReadOnlyCollection<string> addedByOverrides)
        {
            // For example, "MyWorld/region/r.0.0.mca" and "MyWorld\level.dat" both reduce to
            // "MyWorld", which Distinct keeps once.
            return moduleNames
                .Select(moduleName => moduleName.Split(kPathSeparators)[0])
                .Where(IsSafeFolderName)
                .Distinct()
                .Where(folderName => !addedByOverrides.Contains(folderName))
                .Select(folderName => new DirectoryInfo(Path.Combine(savesDirectory.FullName, folderName)))
                .Where(world => world.Exists)
                .ToArray();
        }

        static IEnumerable<(DirectoryInfo Destination, DirectoryInfo Packed)> PackedWorlds(DirectoryInfo overridesDirectory, DirectoryInfo savesDirectory)
        {
            var packedWorlds = new DirectoryInfo(Path.Combine(overridesDirectory.FullName, "saves"));
            // Without a packed saves folder there are no pairs, so both public callers return
            // empty lists.
            if (!packedWorlds.Exists)
            {
                return Array.Empty<(DirectoryInfo Destination, DirectoryInfo Packed)>();
            }

            // Evaluated lazily; each destination's Exists is read when the callers filter.
            return packedWorlds.EnumerateDirectories().Select(packed => (new DirectoryInfo(Path.Combine(savesDirectory.FullName, packed.Name)), packed));
        }

        /// <summary>
        /// Rejects empty names, names ending in a dot or a space, and names containing reserved
        /// characters. For example, "/x" splits to an empty first segment, and "C:" contains a
        /// colon.
        /// </summary>
        static bool IsSafeFolderName(string folderName)
        {
            return folderName.Length > 0 &&
                !folderName.EndsWith(".") &&
                !folderName.EndsWith(" ") &&
                folderName.IndexOfAny(kReservedCharacters) < 0;
        }
    }
}
