using System.IO;
using System.Text.RegularExpressions;

namespace Dratavo.Domain.Games
{
    /// <summary>
    /// A section of a game's mods (a category class and the folder its mods go to).
    /// <see cref="Path"/> is relative to the game install; <see cref="SetDirectory"/> binds the
    /// section to one install.
    /// </summary>
    public class CategorySection
    {
        public int Id { get; set; }

        public int GameId { get; set; }

        public string Name { get; set; }

        public GameSectionPackageMapPackageType PackageType { get; set; }

        /// <summary>
        /// Gets or sets the folder of the section, relative to the game install (or absolute).
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the pattern of the files (relative, lowercased paths) that belong to a mod.
        /// </summary>
        public string InitialInclusionPattern { get; set; }

        /// <summary>
        /// Gets or sets the pattern of further files that a mod includes.
        /// </summary>
        public string ExtraIncludePattern { get; set; }

        /// <summary>
        /// Gets or sets the category class id of the section.
        /// </summary>
        public int GameCategoryId { get; set; }

        /// <summary>
        /// Gets or sets the folder of the section in one game install; null until set.
        /// </summary>
        public DirectoryInfo Directory { get; set; }

        public Regex InitialInclusionRegex => string.IsNullOrEmpty(InitialInclusionPattern) ? null : new Regex(InitialInclusionPattern, RegexOptions.IgnoreCase);

        public Regex ExtraIncludeRegex => string.IsNullOrEmpty(ExtraIncludePattern) ? null : new Regex(ExtraIncludePattern, RegexOptions.IgnoreCase);

        /// <summary>
        /// Returns <see cref="Path"/> with this platform's separators, or null when the section
        /// has no path.
        /// </summary>
        public string GetPlatformSafePath()
        {
            if (Path == null)
            {
                return null;
            }

            return Path.Replace('\\', System.IO.Path.DirectorySeparatorChar).Replace('/', System.IO.Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Sets <see cref="Directory"/> to the section's path under <paramref name="rootPath"/>
        /// (an absolute section path stands as it is).
        /// </summary>
        public void SetDirectory(string rootPath)
        {
            var path = GetPlatformSafePath();
            Directory = new DirectoryInfo(string.IsNullOrEmpty(path) ? rootPath : System.IO.Path.Combine(rootPath, path));
        }
    }
}
