/*
 * Filters for choosing project files by release stability rank, game version type, file date and
 * mod loader. SupportsModloader relies on DetermineModloaderType, which reads loader names out of
 * the file's GameVersion strings.
 */
using Dratavo.Domain.Projects.Files;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Extensions
{
    public static class ModFileExtension
    {
        public static bool IsAcceptable(this ProjectFile file, ProjectFileReleaseType releaseType)
        {
            // Ranks come from SortIndex, so asking for Beta accepts Beta and Release but not
            // Alpha.
            return file.ReleaseType.SortIndex() >= releaseType.SortIndex();
        }

        public static bool SupportsGameVersionTypeId(this ProjectFile modFile, int gameVersionTypeId)
        {
            var sortableGameVersions = modFile.SortableGameVersion;
            if (sortableGameVersions == null)
            {
                return false;
            }

            return sortableGameVersions.Any(sortable => sortable.GameVersionTypeId == gameVersionTypeId);
        }

        public static bool NewerThan(this ProjectFile modFile, ProjectFile file)
        {
            // The comparison is strict, so equal dates return false.
            return modFile.FileDate > file.FileDate;
        }

        public static bool SupportsModloader(this ProjectFile modFile, string modloaderToSupport)
        {
            var supportedModLoaders = DetermineModloaderType(modFile.GameVersion);
            foreach (var modLoader in supportedModLoaders)
            {
                // A null loader name never matches, so the result is then false.
                if (modLoader.Equals(modloaderToSupport, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps the GameVersion entries equal to forge, fabric, quilt or neoforge, ignoring case.
        /// It falls back to forge when the list is null or contains none of them:
        /// ['1.20.1','Fabric'] gives ['Fabric'], while ['1.20.1'] gives ['forge'].
        /// </summary>
        private static IEnumerable<string> DetermineModloaderType(IEnumerable<string> versionsList)
        {
            var supportedModLoaders = new List<string>();
            if (versionsList == null)
            {
                supportedModLoaders.Add("forge");
                return supportedModLoaders;
            }

            foreach (var version in versionsList)
            {
                if (version.Equals("forge", StringComparison.OrdinalIgnoreCase) ||
                    version.Equals("fabric", StringComparison.OrdinalIgnoreCase) ||
                    version.Equals("quilt", StringComparison.OrdinalIgnoreCase) ||
                    version.Equals("neoforge", StringComparison.OrdinalIgnoreCase))
                {
                    supportedModLoaders.Add(version);
                }
            }

            if (supportedModLoaders.Count == 0)
            {
                supportedModLoaders.Add("forge");
            }

            return supportedModLoaders;
        }
    }
}
