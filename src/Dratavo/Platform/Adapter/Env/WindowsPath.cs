/*
 * Resolves the user Documents folder and the Windows install folder once at type initialization,
 * then picks a drive root to use for default directories.
 */
using System;
using System.IO;

namespace Dratavo.Platform.Adapter.Env
{
    public class WindowsPath : PlatformPath
    {
        public static string RootDefaultDir { get; private set; }
        public static string UserDocuments { get; }

        public static string WindowsInstallPath { get; }

        static WindowsPath()
        {
            UserDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            WindowsInstallPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

            // RootDefaultDir takes the root of the first existing folder, so C:\Users\x\Documents
            // gives C:\; the install-path fallback is used without an existence check.
            if (Directory.Exists(UserDocuments))
            {
                RootDefaultDir = Path.GetPathRoot(UserDocuments);
            }
            else if (Directory.Exists(UserProfile))
            {
                RootDefaultDir = Path.GetPathRoot(UserProfile);
            }
            else
            {
                RootDefaultDir = Path.GetPathRoot(WindowsInstallPath);
            }
        }
    }
}
