/*
 * Enables or disables a modpack's mod project by renaming its module folders in the mods
 * directory, with a prefix mask on the folder name marking the disabled state.
 * ChangeProjectActiveState builds one current-state path per installed module and renames each one
 * through TogglePathActiveState. It then adds the resulting paths to the instance's recorded file
 * paths, stores the new enabled flag and publishes a ProjectInstanceChangedEvent for the modpack.
 */
using System.IO;
using System.Linq;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Projects;
using Dratavo.Logging;

namespace Dratavo.Games.StardewValley.Modpack
{
    public class ProjectEnabler : IConcreteProjectEnabler
    {
        private readonly ILogger _logger;
        private readonly IEventBusService _eventBusService;
        private readonly IFileSystemService _fileSystemService;

        public GameId GameId => GameId.StardewValley;

        private readonly string _disabledMask = ".disabled ";

        public ProjectEnabler(ILogger logger, IEventBusService eventBusService, IFileSystemService fileSystemService)
        {
            _logger = logger;
            _eventBusService = eventBusService;
            _fileSystemService = fileSystemService;
        }

        public void ChangeProjectActiveState(IProjectInstance projectInstance, bool enable, string modpackId, string modsDirectory)
        {
            var modpackProjectInstance = projectInstance as ProjectInstance;
            var currentFolderPaths = modpackProjectInstance.FilePaths.ToArray();
            // A HashSet means that modules sharing a folder name are renamed only once.
            var foldersToToggle = new System.Collections.Generic.HashSet<string>();

            foreach (var module in modpackProjectInstance.InstalledFile.Modules)
            {
                var newFolderName = module.Foldername;

                // When enabling, the folder on disk is expected to carry the mask, so the source
                // path gets the prefix. When disabling, the source is the plain folder name.
                if (enable)
                {
                    newFolderName = _disabledMask + module.Foldername;
                }

                var newPath = System.IO.Path.Combine(modsDirectory, newFolderName);

                foldersToToggle.Add(newPath);
            }

            // The set is empty only when the installed file lists no modules. The error is logged
            // and thrown before any rename, state change or event.
            if (foldersToToggle.IsEmpty())
            {
                _logger.Error($"Project: {modpackProjectInstance.InstanceID} does not have files");
                throw new System.Exception($"Project: {modpackProjectInstance.InstanceID} does not have files");
            }

            // The new set is seeded with the paths already recorded, and each renamed path is
            // added to it.
            var newFolderPaths = new System.Collections.Generic.HashSet<string>(modpackProjectInstance.FilePaths);

            foreach (var folderToToggle in foldersToToggle)
            {
                var newPath = TogglePathActiveState(folderToToggle, enable);

                newFolderPaths.Add(newPath);
            }

            modpackProjectInstance.SetFilePaths(newFolderPaths);
            modpackProjectInstance.SetIsEnabled(enable);

            _eventBusService.Publish(new ProjectInstanceChangedEvent(modpackProjectInstance, modpackId, InstanceType.ModpackInstance));
        }

        /// <summary>
        /// Enabling strips every occurrence of the mask anywhere in the path, while disabling
        /// rebuilds only the last segment through BuildDisabledPath. If the target folder already
        /// exists, the rename is skipped and the target path is still returned, so toggling twice
        /// to the same state does not try a second rename.
        /// </summary>
        private string TogglePathActiveState(string path, bool enable)
        {
            string newPath;

            if (enable)
            {
                newPath = path.Replace(_disabledMask, "");
            }
            else
            {
                newPath = BuildDisabledPath(path);
            }

            if (Directory.Exists(newPath))
            {
                return newPath;
            }

            _fileSystemService.Rename(path, newPath);

            return newPath;
        }

        /// <summary>
        /// Removes any mask already in the folder name before adding the prefix, so a masked name
        /// never gets two masks. Example: parent Mods and name Foo give Mods joined with the mask
        /// followed by Foo, and a name that already carries the mask gives the same result.
        /// </summary>
        private string BuildDisabledPath(string originalPath)
        {
            // GetDirectoryName returns null for a root path, and the empty string then stands in
            // as the parent.
            var parentDirectoryPath = Path.GetDirectoryName(originalPath) ?? string.Empty;
            var name = Path.GetFileName(originalPath).Replace(_disabledMask, "");

            return Path.Combine(parentDirectoryPath, _disabledMask + name);
        }
    }
}
