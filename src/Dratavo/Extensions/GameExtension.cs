/*
 * Game-level file system helpers: they check an install directory against the game's known files,
 * locate the addon settings folder, and list settings files either for backup or for one module's
 * removal. Both listing methods get their folder from GetAddonSettingsFolder, which either expands
 * %VAR% segments into an absolute path or combines a relative starting folder with the root path.
 * The listing methods are lazy iterators, so nothing touches the disk until they are enumerated,
 * and DeleteSavedVariables deletes each file as the enumeration yields it.
 */
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Games;
using Dratavo.Domain.Settings;
using Dratavo.Platform.Adapter.Games;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.Extensions
{
    public static class GameExtension
    {
        public static bool IsValidGamePath(this Game game, string directory)
        {
            try
            {
                var gameFiles = game.GameFiles;
                // An empty file list means the path cannot be verified, so it is rejected. A null
                // list throws, and the catch below turns that into false.
                if (!gameFiles.Any())
                {
                    return false;
                }
                if (!Directory.Exists(directory))
                {
                    return false;
                }

                // Create a list of required and optional game files to check for.
                var requiredGameFiles = gameFiles.Where(p => p.IsRequired == true);
                var optionalGameFiles = gameFiles.Where(p => p.IsRequired == false);

                // Make sure that there is at least one file/folder that is required by the game.
                // If there is not any then default to checking at least one game file/folder from the optional list.
                if (requiredGameFiles.Any())
                {
                    return requiredGameFiles.All(f => GameFileChecker.FileExistsInDirectory(directory, f.FileName));
                }
                else
                {
                    return optionalGameFiles.Any(f => GameFileChecker.FileExistsInDirectory(directory, f.FileName));
                }
            }
            catch
            {
                return false;
            }
        }

        public static void DeleteSavedVariables(this Game game, string rootGamePath, string moduleName)
        {
            foreach (var settingsFile in game.GetModuleSettingsFiles(rootGamePath, moduleName))
            {
                settingsFile.Delete();
            }
        }

        public static DirectoryInfo GetAddonSettingsFolder(string rootPath, Game game)
        {
            // handle environment variables
            if (game.AddonSettingsStartingFolder.Contains("%"))
            {
                // Only segments split by the platform separator are examined, so a variable is
                // expanded only when it forms a whole segment.
                var startPathParts = game.AddonSettingsStartingFolder.Split(Path.DirectorySeparatorChar);

                for (var i = 0; i < startPathParts.Length; i++)
                {
                    if (startPathParts[i].StartsWith("%"))
                    {
                        // All percent signs are stripped, so '%APPDATA%' names APPDATA. For
                        // example, '%APPDATA%\Game\Settings' on Windows becomes the APPDATA value
                        // joined with Game and Settings. A variable that is not set yields null,
                        // which string.Join writes as an empty segment.
                        var variable = startPathParts[i].Replace("%", string.Empty);

                        // Both names map to the user's Documents folder through SpecialFolder
                        // instead of an environment lookup.
                        if (variable == "PERSONAL" || variable == "MYDOCUMENTS")
                        {
                            startPathParts[i] = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                        }
                        else
                        {
                            startPathParts[i] = Environment.GetEnvironmentVariable(variable);
                        }
                    }
                }

                // rootPath plays no part in this branch; GetFullPath makes the result absolute.
                return new DirectoryInfo(Path.GetFullPath(string.Join(Path.DirectorySeparatorChar.ToString(), startPathParts)));
            }
            else
            {
                var startPath = GetAddonSettingsStartingFolder(game);
                return new DirectoryInfo(Path.Combine(rootPath, startPath));
            }
        }

        public static IEnumerable<FileInfo> GetAllSettingsFiles(this Game game, string rootPath, bool includeAllFiles)
        {
            if (game.AddonSettingsStartingFolder == null)
            {
                yield break;
            }

            var addonSettingsFolder = GetAddonSettingsFolder(rootPath, game);
            if (!addonSettingsFolder.Exists)
            {
                yield break;
            }

            // Searches every level below the settings folder but not the folder itself, so files
            // lying directly in it are never returned.
            var accountDirs = addonSettingsFolder.EnumerateDirectories(game.AddonSettingsFolderFilter, SearchOption.AllDirectories);
            foreach (var directory in accountDirs)
            {
                var files = directory.GetMatchingFiles(game.AddonSettingsFileFilter, SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    if (file.Name.StartsWith("ChatLog_"))
                    {
                        continue;
                    }

                    if (!includeAllFiles)
                    {
                        // The limit is read again for each file. The comparison is strict, so a
                        // file exactly at the limit is skipped: with a limit of 1,048,576 bytes, a
                        // 1,048,576-byte file is left out.
                        var maxFileSizeToBackup = ElectronSettingsManager.Instance.GetSetting(s => s.AddonSettings.BackupSpaceInBytes);
                        if (!(file.Length < maxFileSizeToBackup))
                        {
                            continue;
                        }
                    }

                    yield return file;
                }
            }
        }

        public static IEnumerable<FileInfo> GetModuleSettingsFiles(this Game game, string rootPath, string moduleName)
        {
            // Without a starting folder, the iterator yields nothing.
            if (game.AddonSettingsStartingFolder == null)
            {
            }
            else
            {
                var addonSettingsFolder = GetAddonSettingsFolder(rootPath, game);
                if (!addonSettingsFolder.Exists)
                {
                    yield break;
                }

                IEnumerable<DirectoryInfo> directories = null;
                // Any '*' in the folder filter means only the immediate children are scanned and
                // the filter text itself is not applied. Otherwise, matching folders are searched
                // at every level.
                if (game.AddonSettingsFolderFilter.Contains("*"))
                {
                    directories = addonSettingsFolder.EnumerateDirectories();
                }
                else
                {
                    directories = addonSettingsFolder.EnumerateDirectories(game.AddonSettingsFolderFilter, SearchOption.AllDirectories);
                }

                string fileFilter;
                if (game.AddonSettingsFileRemovalFilter.Contains("{Module}"))
                {
                    // Each ';'-separated pattern gets the module name plus a .bak twin, and
                    // AddOns.txt and ChatLog_ entries are dropped. For example,
                    // '{Module}.lua;AddOns.txt' with module Foo becomes 'Foo.lua;Foo.lua.bak'.
                    var filters = game.AddonSettingsFileRemovalFilter.Split(';').ToList();
                    var fileFilters = new List<string>();
                    filters.ForEach(p =>
                    {
                        if (p != "AddOns.txt" && !p.StartsWith("ChatLog_"))
                        {
                            var filter = p.Replace("{Module}", moduleName);
                            fileFilters.Add(filter);
                            fileFilters.Add(filter + ".bak");
                        }
                    });
                    fileFilter = string.Join(";", fileFilters.ToArray());
                }
                else
                {
                    // Without a {Module} placeholder, the removal filter is used unchanged,
                    // whatever the module.
                    fileFilter = game.AddonSettingsFileRemovalFilter;
                }

                foreach (var accountDir in directories)
                {
                    // Files are matched recursively inside each selected folder.
                    var files = accountDir.GetMatchingFiles(fileFilter, SearchOption.AllDirectories);
                    foreach (var file in files)
                    {
                        yield return file;
                    }
                }
            }
        }

        private static string GetAddonSettingsStartingFolder(Game game)
        {
            return game.AddonSettingsStartingFolder.Replace(@"\", "/");
        }
    }
}
