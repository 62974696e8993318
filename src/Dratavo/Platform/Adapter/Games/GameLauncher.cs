/*
 * Starts an external launcher after checking that its file exists, and reports a missing file
 * through its own exception type.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Dratavo.Platform.Adapter.Games
{
    public class GameLaunchException : Exception
    {
        public GameLaunchException(string message) : base(message)
        {

        }
    }

    public class GameLauncher
    {
        public static void Launch(string launcherPath, string workingDirectory)
        {
            // Empty paths throw ArgumentNullException too, not only null ones.
            if (String.IsNullOrEmpty(launcherPath))
                throw new ArgumentNullException(nameof(launcherPath));

            if (!File.Exists(launcherPath))
                throw new GameLaunchException($"Launcher does not exist in {launcherPath}");

            // Shell execute lets the OS open the file as a double-click would; the working
            // directory is passed on unchecked.
            ProcessStartInfo launcherStarter = new ProcessStartInfo() {
                FileName = launcherPath,
                WorkingDirectory = workingDirectory,
                UseShellExecute = true
            };

            Process process = new Process()
            {
                StartInfo = launcherStarter
            };
            // Returns as soon as the process starts, without waiting for it to exit.
            process.Start();
        }
    }
}
