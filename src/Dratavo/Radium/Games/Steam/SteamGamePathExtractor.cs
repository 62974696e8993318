using System;
using System.IO;
using System.Linq;

namespace Dratavo.Radium.Games.Steam
{
    /// <summary>
    /// Keeps the part of a path from its steamapps folder on (e.g. steamapps\common\Game), which
    /// stands under any Steam library; a path without a steamapps folder gives null.
    /// </summary>
    internal class SteamGamePathExtractor : ISteamGamePathExtractor
    {
        public string GetRelativeGamePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            var parts = path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            var index = Array.FindIndex(parts, part => string.Equals(part, "steamapps", StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                return null;
            }

            return Path.Combine(parts.Skip(index).ToArray());
        }
    }
}
