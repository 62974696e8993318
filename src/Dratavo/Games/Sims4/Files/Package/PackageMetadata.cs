using System.Collections.Generic;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Games.Sims4.Files.Package
{
    /// <summary>
    /// Package mods carry tags from their CAS parts, and no author or description.
    /// </summary>
    public class PackageMetadata : ModMetadata
    {
        public PackageMetadata(string name, string thumbnailPath, IEnumerable<string> modulePaths, IEnumerable<ModTags> tags, bool isEnabled)
            : base(name, thumbnailPath, modulePaths, tags, string.Empty, string.Empty, isEnabled)
        {
        }
    }
}
