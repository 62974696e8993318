/*
 * ModMetadata subtype whose constructor requires every field, including tags, author and
 * description, and forwards them unchanged to the base.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Projects.Files
{
    public class TrayItemMetadata : ModMetadata
    {
        public TrayItemMetadata(string name, string thumbnailPath, IEnumerable<string> modulePaths, IEnumerable<ModTags> tags, string author, string description, bool isEnabled) : base(name, thumbnailPath, modulePaths, tags, author, description, isEnabled)
        { }
    }
}
