using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Dratavo.Radium.Games.Steam
{
    /// <summary>
    /// Finds Steam's install folder (the registry's SteamPath on Windows, the usual folder
    /// elsewhere) and its game folders: steamapps\common of the install folder and of every
    /// library that steamapps\libraryfolders.vdf names.
    /// </summary>
    public class SteamService : ISteamService
    {
        public string GetSteamLauncherInstallPath()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam"))
                {
                    var path = key?.GetValue("SteamPath") as string;
                    return string.IsNullOrEmpty(path) ? null : Path.GetFullPath(path);
                }
            }

            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var candidate = RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? Path.Combine(home, "Library", "Application Support", "Steam")
                : Path.Combine(home, ".steam", "steam");
            return Directory.Exists(candidate) ? candidate : null;
        }

        public IEnumerable<string> GetGameFolders()
        {
            var steamPath = GetSteamLauncherInstallPath();
            if (steamPath == null)
            {
                return Enumerable.Empty<string>();
            }

            var libraries = new List<string> { steamPath };
            var libraryFolders = Path.Combine(steamPath, "steamapps", "libraryfolders.vdf");
            if (File.Exists(libraryFolders))
            {
                foreach (Match match in Regex.Matches(File.ReadAllText(libraryFolders), "\"path\"\\s+\"([^\"]+)\""))
                {
                    libraries.Add(match.Groups[1].Value.Replace(@"\\", @"\"));
                }
            }

            return libraries
                .Select(library => Path.Combine(library, "steamapps", "common"))
                .Where(Directory.Exists)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
