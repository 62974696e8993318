using System;

namespace Dratavo.Radium.Games.Steam
{
    /// <summary>
    /// The part of a detection hint path below steamapps\common (the game's own folder and what
    /// follows), or null when the hint does not point into a Steam library.
    /// </summary>
    public class SteamGamePathExtractor : ISteamGamePathExtractor
    {
        private const string CommonFolder = "steamapps/common/";

        public string GetRelativeGamePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            var normalized = path.Replace('\\', '/');
            var index = normalized.IndexOf(CommonFolder, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                return null;
            }

            var relative = normalized.Substring(index + CommonFolder.Length).Trim('/');
            return relative.Length == 0 ? null : relative.Replace('/', System.IO.Path.DirectorySeparatorChar);
        }
    }
}
