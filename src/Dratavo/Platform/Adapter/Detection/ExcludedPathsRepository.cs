using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.Platform.Adapter.Detection
{
    /// <summary>
    /// The platform's system folders, which hold no games: the Windows folder, the temp folder, the
    /// recycle bins and volume information folders of every drive, and on Unix the kernel and
    /// device trees.
    /// </summary>
    public class ExcludedPathsRepository : IExcludedPathsRepository
    {
        private static readonly string[] ExcludedNames = { "$Recycle.Bin", "System Volume Information", "$WINDOWS.~BT", "Windows.old" };

        private readonly HashSet<string> _excludedPaths;

        public ExcludedPathsRepository()
        {
            var paths = new List<string>
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                Path.GetTempPath()
            };
            if (Path.DirectorySeparatorChar == '/')
            {
                paths.AddRange(new[] { "/proc", "/sys", "/dev" });
            }

            _excludedPaths = new HashSet<string>(paths.Where(p => !string.IsNullOrEmpty(p)).Select(Normalize), StringComparer.OrdinalIgnoreCase);
        }

        public bool Exists(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            var fullPath = Normalize(path);
            return _excludedPaths.Contains(fullPath) || ExcludedNames.Contains(Path.GetFileName(fullPath), StringComparer.OrdinalIgnoreCase);
        }

        private static string Normalize(string path)
        {
            var fullPath = Path.GetFullPath(path);
            var root = Path.GetPathRoot(fullPath);
            return fullPath.Length > root.Length ? fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : fullPath;
        }
    }
}
