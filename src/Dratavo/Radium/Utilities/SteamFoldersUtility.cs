/*
 * Finds the Steam install folder and the extra library folders listed in its libraryfolders.vdf,
 * and caches the list in a static field shared by all callers. The cache is checked before the
 * lock and again inside it, so cached calls skip locking while only one thread rebuilds the list.
 * Passing force bypasses the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dratavo.Logging;
using Microsoft.Win32;

namespace Dratavo.Radium.Utilities
{
    public sealed class SteamFoldersUtility
    {
        private static readonly object _sync = new object();
        private static List<string> _steamGamesFolders = null;

        public static List<string> GetAllSteamLibraries(bool force = false)
        {
            if (_steamGamesFolders != null && !force)
            {
                // The cached list itself is returned, so a caller that modifies it changes what
                // later calls see.
                return _steamGamesFolders;
            }

            lock (_sync)
            {
                try
                {
                    if (_steamGamesFolders != null && !force)
                    {
                        return _steamGamesFolders;
                    }

                    _steamGamesFolders = new List<string>();
                    string steamInstallPath = null;
                    // The fallback path applies only when the key exists without a SteamPath
                    // value. A missing key yields null, which leaves steamInstallPath null and
                    // returns the empty list.
                    string steamInstallPathRaw = (Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Valve\Steam", "SteamPath", @"c:\program files (x86)\steam") as string);
                    if (steamInstallPathRaw != null)
                    {
                        steamInstallPath = steamInstallPathRaw.Trim('"');
                    }

                    if (string.IsNullOrEmpty(steamInstallPath) || !Directory.Exists(steamInstallPath))
                    {
                        return _steamGamesFolders;
                    }

                    _steamGamesFolders.Add(steamInstallPath);
                    string folderInfo = Path.Combine(steamInstallPath, $"steamapps{Path.DirectorySeparatorChar}libraryfolders.vdf");
                    if (!File.Exists(folderInfo))
                    {
                        return _steamGamesFolders;
                    }

                    foreach (string content in File.ReadAllLines(folderInfo))
                    {
                        // Each line is split on double tabs, and each piece has its quotes, braces
                        // and tabs stripped and its doubled backslashes collapsed. For a line
                        // \t\t"path"\t\t"D:\\Games" the pieces become path and D:\Games. Only
                        // pieces that name an existing directory not already in the list are kept.
                        foreach (string currentPath in content.Split(new[] { "\t\t" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string trimmed = currentPath.Replace("\"", "").Replace("}", "").Replace("\n", "").Replace("\t", "").Replace(@"\\", @"\");
                            if (Directory.Exists(trimmed) && !_steamGamesFolders.Contains(trimmed))
                            {
                                _steamGamesFolders.Add(trimmed);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Error while trying to get stream libraries: " + e.Message, e);
                    // A failure caches an empty list, so later calls return it until one is made
                    // with force.
                    _steamGamesFolders = new List<string>();
                }
            }

            return _steamGamesFolders;
        }
    }
}
