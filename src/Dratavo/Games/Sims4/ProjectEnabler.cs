/*
 * Enables or disables an installed mod by renaming each of its files between "name" and
 * "name.disabled". It then stores the new paths and state on the mod instance and publishes a
 * ModInstanceChangedEvent. When the instance has no file paths, they are first rebuilt from its
 * installed modules, using each module's path and its ".disabled" variant and, for folders,
 * everything beneath them. Directories in the path list are kept as they are; only files are
 * renamed.
 */
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Projects;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using Dratavo.Common.Extensions;

namespace Dratavo.Games.Sims4
{
    public class ProjectEnabler : IConcreteProjectEnabler, IGameSpecific
    {
        private readonly ILogger _logger;
        private readonly IEventBusService _eventBusService;
        private readonly IFileSystemService _fileSystemService;

        public GameId GameId => (GameId)TS4Constants.kTS4GameID;

        public ProjectEnabler(ILogger logger, IEventBusService eventBusService, IFileSystemService fileSystemService)
        {
            _logger = logger;
            _eventBusService = eventBusService;
            _fileSystemService = fileSystemService;
        }

        /// <inheritdoc/>
        public void ChangeProjectActiveState(IProjectInstance projectInstance, bool enable, string modpackId, string modsDirectory)
        {
            var modInstance = projectInstance as IModInstance;
            if (modInstance.FilePaths == null || modInstance.FilePaths.Length == 0)
            {
                // A set, so a path reached through both a module and its variant, or through
                // overlapping folders, appears only once.
                var matchedFilesLocation = new HashSet<string>();
                foreach (var module in modInstance.InstalledFile.Modules)
                {
                    var folderName = Path.Combine(modInstance.ModFolderDir.FullName, module.Foldername);
                    AddAllFilesInFolder(folderName, matchedFilesLocation);

                    var disabledFolderName = Path.Combine(modInstance.ModFolderDir.FullName, module.Foldername + ".disabled");
                    AddAllFilesInFolder(disabledFolderName, matchedFilesLocation);
                }

                // No matching file or folder ends the call with an exception before anything is
                // renamed.
                if (matchedFilesLocation.IsEmpty())
                {
                    _logger.Error($"Project: {modInstance.InstanceID} does not have FilePaths");
                    throw new Exception($"Project: {modInstance.InstanceID} does not have FilePaths");
                }

                modInstance.SetFilePaths(matchedFilesLocation);
            }
            var updatedFilePaths = new List<string>();
            foreach (var filePath in modInstance.FilePaths)
            {
                if (Directory.Exists(filePath))
                {
                    // A directory stays in the list unchanged; the files inside it are listed
                    // separately and renamed on their own.
                    updatedFilePaths.Add(filePath);
                }
                else
                {
                    try
                    {
                        var updatedFileName = ToggleFileActiveState(filePath, enable);
                        updatedFilePaths.Add(updatedFileName);
                    }
                    catch (FileNotFoundException notFoundException)
                    {
                        // A file that exists in neither form is logged and left out of the updated
                        // list, so it drops out of FilePaths.
                        _logger.Warn(notFoundException, $"Unable to toggle file active state to ${enable}. Error: ${notFoundException.Message}");
                    }
                }


            }
            // Replaces the paths with the post-rename names, so the next toggle starts from the
            // files as they now are.
            modInstance.SetFilePaths(updatedFilePaths);
            modInstance.SetIsEnabled(enable);

            _eventBusService.Publish(new ModInstanceChangedEvent(modInstance, InstalledModChangedReason.UpdateIsEnabled));
        }

        /// <summary>
        /// Example: "Mods\a.package.disabled" with enable true targets "Mods\a.package" and, if
        /// that file is missing, renames the ".disabled" file to it. With enable false it renames
        /// "Mods\a.package" to "Mods\a.package.disabled". If the target already exists, nothing is
        /// renamed. Every ".disabled" in the name is removed before the target is built.
        /// </summary>
        private string ToggleFileActiveState(string file, bool enable)
        {
            var filePath = Path.GetDirectoryName(file) ?? string.Empty;
            var fileName = Path.GetFileName(file).Replace(".disabled", string.Empty);
            var disabledFileName = $"{fileName}.disabled";

            var enabledFilePath = enable ? Path.Combine(filePath, fileName) : Path.Combine(filePath, disabledFileName);

            if (File.Exists(enabledFilePath))
            {
                return enabledFilePath;
            }
            else
            {
                var disabledFilePath = enable ? Path.Combine(filePath, disabledFileName) : Path.Combine(filePath, fileName);

                if (!File.Exists(disabledFilePath))
                {
                    throw new FileNotFoundException($"File '{file}' does not exist in path '{filePath}'");
                }
                _fileSystemService.Rename(disabledFilePath, enabledFilePath);

                return enabledFilePath;
            }
        }

        /// <summary>
        /// A folder adds itself plus every file beneath it, a file adds just itself, and a path
        /// that does not exist adds nothing.
        /// </summary>
        private void AddAllFilesInFolder(string path, HashSet<string> matchedFilesLocation)
        {
            if (Directory.Exists(path))
            {
                matchedFilesLocation.Add(path);

                var filesFolderPath = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories);
                foreach (var filePath in filesFolderPath)
                {
                    matchedFilesLocation.Add(filePath);
                }
            }
            else if (File.Exists(path))
            {
                matchedFilesLocation.Add(path);
            }
        }
    }
}
