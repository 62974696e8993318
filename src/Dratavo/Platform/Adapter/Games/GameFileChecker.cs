using System.IO;

namespace Dratavo.Platform.Adapter.Games
{
    /// <summary>
    /// Tells whether a game file or folder named by the service (a relative path, written with
    /// either separator) stands in a directory.
    /// </summary>
    public static class GameFileChecker
    {
        public static bool FileExistsInDirectory(string directory, string fileName)
        {
            if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            string relative = fileName.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
            string path = Path.Combine(directory, relative);
            return File.Exists(path) || Directory.Exists(path);
        }
    }
}
