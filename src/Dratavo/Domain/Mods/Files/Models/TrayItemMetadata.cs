/*
 * A concrete metadata kind that adds nothing to ModMetadata but, unlike the base, requires tags,
 * author and description to be passed explicitly.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Mods.Files.Models
{
    public class TrayItemMetadata : ModMetadata
    {
        public TrayItemMetadata(string name, string thumbnailPath, IEnumerable<string> modulePaths, IEnumerable<ModTags> tags, string author, string description) : base(name, thumbnailPath, modulePaths, tags, author, description)
        {

        }
    }
}
