/*
 * Keeps the UE4SS mods.txt in the instance folder in step with a mod's modules after install or
 * uninstall, but only for instances in the category that SupportsPostActions accepts. Installation
 * prepends a "Folder : 1" line for each module folder present on disk, unless a line with that
 * entry name already exists. Each read-modify-write runs as a job on the injected queue and is
 * awaited before the next module. Uninstallation removes every matching line directly, without the
 * queue. Both directions match entries through IsEntryFor, which compares the trimmed text before
 * the first colon ordinally.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Installation;
using Dratavo.Domain.Mods;
using Dratavo.Logging;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Mods;
using Dratavo.Radium.Mods.Actions;
using Dratavo.Radium.Mods.ConflictResolution;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.Games.Palworld
{
    internal class PalworldPostProjectActionsService(ILogger logger, IUe4ssSerialExecutionQueue serialFileOperationsExecutionQueue) : IConcretePostProjectActionsService
    {
        private readonly ILogger _logger = logger;
        private readonly IUe4ssSerialExecutionQueue _ue4ssSerialExecutionQueue = serialFileOperationsExecutionQueue;
        public GameId GameId => GameId.Palworld;

        public async Task PreformPostInstallation(IModInstance instance)
        {
            // Instances outside the supported category leave mods.txt untouched.
            if (!SupportsPostActions(instance)) return;

            var modsPath = instance.FullPath.FullName;
            var modsTxtFile = Path.Combine(modsPath, "mods.txt");

            foreach (var module in instance.InstalledFile.Modules)
            {
                var modulePath = Path.Combine(modsPath, module.Foldername);
                // Modules whose folder was not extracted get no entry, so only folders that exist
                // are added.
                if (!Directory.Exists(modulePath ))
                {
                    continue;
                }
                // Example: folder "MyMod" gives "MyMod : 1\n", which IsEntryFor matches back to
                // "MyMod".
                var enableFolderLine = module.Foldername + " : 1\n";
                await _ue4ssSerialExecutionQueue.Enqueue(async () =>
                {
                    // ReadAllText throws if mods.txt does not exist. Splitting on '\n' leaves any
                    // '\r' at line ends, but the colon cut or Trim in IsEntryFor keeps matches
                    // working.
                    var existingContent = File.ReadAllText(modsTxtFile);

                    // The check compares the entry name of each line with the folder name.
                    if (Array.Exists(existingContent.Split('\n'), (line) => IsEntryFor(line, module.Foldername)))
                    {
                        _logger.Info($"The mod {module.Foldername} already exists in {modsTxtFile}");
                        return;
                    }

                    // New entries go at the top, ahead of all existing lines.
                    var updatedContent = enableFolderLine + existingContent;
                    System.IO.File.WriteAllText(modsTxtFile, updatedContent);
                });
            }
        }

        public Task PreformPostUninstallation(IModInstance instance)
        {
            if (!SupportsPostActions(instance)) return Task.CompletedTask;

            var modsPath = instance.FullPath.FullName;
            var modsTxtFile = Path.Combine(modsPath, "mods.txt");

            foreach (var module in instance.InstalledFile.Modules)
            {
                var modulePath = Path.Combine(modsPath, module.Foldername);
                // Only folders still on disk are looked up; if the folder is already gone, its
                // line stays in mods.txt.
                if (!Directory.Exists(modulePath))
                {
                    continue;
                }

                // Every line whose entry name matches the folder name is dropped.
                RemoveLinesContainingString(modsTxtFile, module.Foldername);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// ReadAllLines accepts both \n and \r\n endings, and WriteAllLines writes each kept line
        /// followed by the platform newline, so the rewritten file always ends with a newline.
        /// </summary>
        private void RemoveLinesContainingString(string filePath, string stringToRemove)
        {
            try
            {
                // Read all lines from the file
                string[] lines = File.ReadAllLines(filePath);

                // Filter out lines whose entry name matches the specified string
                lines = Array.FindAll(lines, (line) => !IsEntryFor(line, stringToRemove));

                // Write the remaining lines back to the file
                File.WriteAllLines(filePath, lines);
            }
            catch (Exception ex)
            {
                // Any read or write failure is rethrown as a plain Exception carrying only the
                // original message text.
                throw new Exception($"Error removing lines: {ex.Message}");
            }
        }

        /// <summary>
        /// Keyed on the addon's game category ID; the prerequisites service requires the same value
        /// before installing UE4SS.
        /// </summary>
        private bool SupportsPostActions(IModInstance instance)
        {
            return instance.ParentAddon.CategorySection.GameCategoryId == 6839;
        }

        /// <summary>
        /// Example: " MyMod : 1" has its colon at index 7, giving " MyMod ", which trims to
        /// "MyMod". A line without a colon is compared whole, and matching is case-sensitive.
        /// </summary>
        private static bool IsEntryFor(string line, string folderName)
        {
            var colon = line.IndexOf(':');
            var name = colon >= 0 ? line.Substring(0, colon) : line;
            return name.Trim().Equals(folderName, StringComparison.Ordinal);
        }

    }
}
