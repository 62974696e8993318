/*
 * Metadata for a script mod, passing name, thumbnail path and module paths through with no tags
 * and empty author and description.
 */
using System.Collections.Generic;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Sims4.Files.Package;

namespace Dratavo.Games.Sims4.Script
{
    public class ScriptMetadata : ModMetadata
    {
        public ScriptMetadata(string name, string thumbnailPath, IEnumerable<string> modulePaths, bool isEnabled)
            : base(name, thumbnailPath, modulePaths, null, string.Empty, string.Empty, isEnabled)
        {
        }
    }
}
