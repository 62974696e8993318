/*
 * Metadata for a tray item: every argument, including tags, author and description, goes unchanged
 * to ModMetadata, and nothing is added.
 */
using System.Collections.Generic;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Sims4.Files.Package;

namespace Dratavo.Games.Sims4.Files.TrayItem
{
    public class TrayItemMetadata : ModMetadata
    {
        public TrayItemMetadata(string name,
            string thumbnailPath,
            IEnumerable<string> modulePaths,
            IEnumerable<ModTags> tags,
            string author,
            string description,
            bool isEnabled) : base(name, thumbnailPath, modulePaths, tags, author, description, isEnabled) { }
    }
}
