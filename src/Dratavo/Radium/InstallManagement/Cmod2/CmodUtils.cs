/*
 * Builds and creates folders under the machine-wide application data folder, and deletes empty
 * directories upward until reaching a game folder.
 */
using System;
using System.Linq;
using System.IO;

namespace Dratavo.Radium.InstallManagement.Cmod2
{
    public static class CmodUtils
    {
        public static string GetMyDratavoFolder(string folderName)
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The trailing separator lets folderName be appended by plain concatenation below;
            // e.g. "Foo" yields <CommonApplicationData>/Dratavo Client/Foo.
            folder = Path.Combine(folder, "Dratavo Client" + Path.DirectorySeparatorChar);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            if (!Directory.Exists(folder + folderName))
            {
                Directory.CreateDirectory(folder + folderName);
            }
            
            return folder + folderName;
        }

        public static string GetModDataFolder(string gameName)
        {
            var folder = GetMyDratavoFolder(gameName);
            // Only the game folder is created; the ModData subfolder path is returned without
            // being created.
            return Path.Combine(folder, "ModData");
        }

        /// <summary>
        /// This method takes an empty directory only!!! Do not start on a directory that contains files
        /// </summary>
        public static void DeleteFolders(DirectoryInfo modDirectory, string gamePath)
        {
            if (string.Equals(modDirectory.FullName, gamePath, StringComparison.InvariantCultureIgnoreCase))
                return;

            // Deletes this directory only if it is empty, then recurses to its parent, stopping at
            // the first non-empty directory or at gamePath (compared by FullName, ignoring case).
            if (!modDirectory.GetFiles().Any() && !modDirectory.GetDirectories().Any())
            {
                var parent = modDirectory.Parent;
                modDirectory.Delete();

                DeleteFolders(parent, gamePath);
            }
        }
    }
}
