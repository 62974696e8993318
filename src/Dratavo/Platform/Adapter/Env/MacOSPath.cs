/*
 * Adds a macOS shared documents path, built once when the type initializes: a separator-rooted
 * users directory, then the shared and documents subdirectories.
 */
using System.IO;

namespace Dratavo.Platform.Adapter.Env
{
    public class MacOSPath : UnixPath
    {
        public static string UserShared { get; }

        static MacOSPath()
        {
            char directorySeparatorChar = Path.DirectorySeparatorChar;
            UserShared = Path.Combine($"{directorySeparatorChar.ToString()}{kUsersDirectory}", kSharedDirectory, kDocumentsDirectory);
        }
    }
}
