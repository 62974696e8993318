/*
 * Prepares the data for exporting a modpack instance and starts the export. GetExportTreeAsync
 * builds a selection tree from the instance's install folder and preselects the "mods" folder. It
 * refreshes each installed file's availability from the installed-mod repository and marks the
 * files in the mods folder as unknown. It then re-marks the files of installed projects as
 * selected, with a validity flag. Finally it ensures the export folder exists and sets the root's
 * validity from all of its descendants. ExportModpack converts the UI selection back into a
 * selection item and enqueues an export task, so the export itself runs later on the task manager.
 */
using Dratavo.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Radium.Mods;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.Extensions;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Radium.Modpacks.Models;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Mods;
using Dratavo.Radium.Addons;
using Dratavo.Domain.Mods.Files;
using System.IO;
using Dratavo.Radium.Extensions;

namespace Dratavo.Radium.Modpacks.Export
{
    /// <summary>
    /// A service for exporting game instances and its mods to unified zip file.
    /// </summary>
    class ModpacksExportService : IModpacksExportService
    {
        private readonly ILogger _logger;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IModpackInstallTaskFactory _modpackInstallTaskFactory;
        private readonly IInstalledModRepository _installedModRepository;
        private readonly InstallTaskManager _modpackInstanceInstallTaskManager;

        public ModpacksExportService(ILogger logger, IModpackInstanceRepository modpackInstanceRepository, IInstalledModRepository installedModRepository, InstallManagement.IInstallTaskManagerProvider installTaskManagerProvider, IModpackInstallTaskFactory modpackInstallTaskFactory)
        {
            _logger = logger;
            _modpackInstanceRepository = modpackInstanceRepository;
            _installedModRepository = installedModRepository;
            _modpackInstallTaskFactory = modpackInstallTaskFactory;
            // Export tasks share the manager that the provider exposes as AddonInstallTaskManager.
            _modpackInstanceInstallTaskManager = installTaskManagerProvider.AddonInstallTaskManager;
        }

        /// <summary>
        /// Export the selected folders and mod files in game instance to a zip file.
        /// </summary>
        /// <param name="guid">Game instance guid.</param>
        /// <param name="request">Export request.</param>
        public void ExportModpack(string guid, ExportModpackRequestModel request)
        {
            _logger.Info($"Exporting game instance {guid}");

            var modpackInstance = _modpackInstanceRepository.GetModpack(guid);
            // If the request has no RootNode, the factory receives a null selection root.
            var rootNode = request?.RootNode?.ToModpackExportSelectionItem();
            var modpackInstallTask = _modpackInstallTaskFactory.CreateExportModpackInstallTask(modpackInstance, rootNode, request.TargetPath, request.PackageName, request.PackageVersion);
            // The method returns right after enqueueing. Neither progress nor completion of the
            // export is reported back to the caller.
            _modpackInstanceInstallTaskManager.Enqueue(modpackInstallTask);
        }

        /// <summary>
        /// Get game instance export items tree nodes and mark installed mods.
        /// </summary>
        /// <param name="modpackInstanceId">Game instance guid.</param>
        /// <returns>Game instance export items tree model.</returns>
        public async Task<ExportModpackItemModel> GetExportTreeAsync(string modpackInstanceId)
        {
            _logger.Info($"Getting game instance export items tree {modpackInstanceId}");

            var modpackInstance = _modpackInstanceRepository.GetModpack(modpackInstanceId);

            // build tree from game instance files
            var selectionRoot = ExportModpackSelectionItem.ExportModpackSelectionModel.BuildTree(modpackInstance.InstallPath) ?? throw new Exception("Failed getting modpack export tree");

            // select mods folder on root node and its leafs
            SelectFolder(selectionRoot, "mods");

            // update installed files availability status
            await UpdateInstalledFileAvailabilityAsync(modpackInstance);

            // mark mod files as unknown
            MarkModFilesAsUnknown(selectionRoot);

            // set checked to installed mods and update their availability status
            foreach (ProjectInstance addon in modpackInstance.InstalledProjects)
            {
                // Projects with no installed file are left as they are. A file of theirs inside
                // the mods folder therefore keeps the IsUnknown flag set by MarkModFilesAsUnknown.
                var modFile = addon.InstalledFile;
                if (modFile != null)
                {
                    // The node lookup below compares this string with each node's Path by plain
                    // equality. A path built with different separators or casing will not match,
                    // and the node stays unselected. Because SingleOrDefault is used, two nodes
                    // with the same path would throw.
                    var filePath = Path.Combine(addon.FullPath.ToString(), addon.FileNameOnDisk);

                    // Select addons
                    var modNode = selectionRoot.Children
                        .SelectNestedChildren(t => t.Children)
                        .SingleOrDefault(t => t.Path == filePath);

                    if (modNode != null)
                    {
                        modNode.IsSelected = true;
                        // A file counts as valid when it is available or its status is Deleted.
                        // For example, an unavailable file whose status is Deleted is still valid.
                        // An unavailable file with any other status makes this node invalid, and
                        // the root check below then fails.
                        modNode.IsValid = modFile.IsAvailable || modFile.FileStatus == ProjectFileStatus.Deleted;
                        // This clears the unknown mark that MarkModFilesAsUnknown set earlier, so
                        // only files recognised as installed mods lose it.
                        modNode.IsUnknown = false;
                    }
                }
            }

            // validate selected mods files are available
            EnsureExportFolder();

            // The root is valid only when no descendant at any depth has IsValid false. This
            // counts every node, selected or not. It must run after the mod nodes have been
            // updated above, because their IsValid values were set there.
            selectionRoot.IsValid = selectionRoot.Children
                .SelectNestedChildren(t => t.Children)
                .Count(c => c.IsValid.Equals(false))
                .Equals(0);

            return selectionRoot.ToExportModpackItemModel();
        }

        /// <summary>
        /// Update availability status for mod files, we must do this because the installed file could be unavailable and we must let this known to the UI.
        /// </summary>
        /// <returns></returns>
        public async Task UpdateInstalledFileAvailabilityAsync(ModpackInstance modpackInstance)
        {
            // Errors are logged here and then rethrown, so GetExportTreeAsync also fails when the
            // availability refresh fails.
            try
            {
                // cache all addons that installed in this instance
                var modIDs = modpackInstance.InstalledProjects.Select(addon => addon.ModID).ToArray();
                // The repository cache is filled with the instance's mod ids before the file
                // lookup below, which reads from that repository.
                _installedModRepository.UpdateCache(modIDs);

                var modFilePairs = GetInstanceInstalledModFilePairs(modpackInstance);
                // Results are keyed by file id for lookup in the loop. ToDictionary throws if the
                // repository returns two files with the same id.
                var modFiles = (await _installedModRepository.GetModFilesAsync(modFilePairs)).ToDictionary(x => x.Id, x => x);
                _logger.Info($"Updating game instance {modpackInstance.Id} - {modpackInstance.Name}"
                                + " installed files availability status");

                foreach (var instanceAddon in modpackInstance.InstalledProjects)
                {
                    // This skips projects that have no installed file or no file id. The same
                    // projects are left out of the pairs built by
                    // GetInstanceInstalledModFilePairs.
                    if (instanceAddon.InstalledFile?.Id == null)
                    {
                        _logger.Error($"Skipping mod {instanceAddon.Project.GetDebugInfo()}" +
                            " file availability status update. since it has not installed file id");
                        continue;
                    }

                    //try getting cached mod file
                    var modFile = modFiles.TryGetValue(instanceAddon.InstalledFile.Id, out var file) ? file : null;

                    if (modFile is null)
                    {
                        _logger.Error($"Skipping mod {instanceAddon.Project.GetDebugInfo()}" +
                            " file availability status update. since we can't find its mod file");
                    }
                    else
                    {
                        if (!instanceAddon.InstalledFile.IsAvailable && modFile.IsAvailable)
                        {
                            _logger.Warn($"ModFile: '{instanceAddon.FileNameOnDisk} ({instanceAddon.InstalledFile?.Id})' for Mod {instanceAddon.Project.GetDebugInfo()} is currently marked as Unavailable, but is Available on the API");
                        }
                        else if (instanceAddon.InstalledFile.IsAvailable && !modFile.IsAvailable)
                        {
                            _logger.Warn($"ModFile: '{instanceAddon.FileNameOnDisk} ({instanceAddon.InstalledFile?.Id})' for Mod {instanceAddon.Project.GetDebugInfo()}  is currently marked as Available, but is Unavailable on the API");
                        }

                        // The local IsAvailable is replaced with the repository's value. For
                        // example, a file marked available locally but unavailable in the
                        // repository becomes unavailable here, which later makes its tree node
                        // invalid.
                        instanceAddon.InstalledFile.IsAvailable = modFile?.IsAvailable == true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Requests our file pairs from the instance
        /// </summary>
        /// <param name="modpackInstance"></param>
        private IEnumerable<ModFilePair> GetInstanceInstalledModFilePairs(ModpackInstance modpackInstance)
        {
            // A pair is added only for projects that have an installed file, so the repository is
            // never asked about a null file.
            var modFilePairs = new List<ModFilePair>();
            foreach (ProjectInstance addon in modpackInstance.InstalledProjects)
            {
                if (addon.InstalledFile is null)
                {
                    _logger.Error("InstalledAddon " + addon.Project.GetDebugInfo() + " has null InstalledFile");
                    continue;
                }
                modFilePairs.Add(new ModFilePair(addon.ModID, addon.InstalledFile.Id));
            }

            return modFilePairs;
        }

        /// <summary>
        /// Select folder by name on first level.
        /// </summary>
        /// <param name="exportModpackSelectionItem">Export modpack selection item.</param>
        /// <param name="folderName">Folder name.</param>
        private void SelectFolder(ExportModpackSelectionItem exportModpackSelectionItem, string folderName)
        {
            // This takes the first node named folderName from the sequence that
            // SelectNestedChildren yields over the root's children. Only that node and what
            // SelectChildren(true) covers are selected. If no node has that name, nothing changes.
            var item = exportModpackSelectionItem.Children
                .SelectNestedChildren(t => t.Children, true)
                .FirstOrDefault(t => t.Name == folderName);

            if (item != null)
            {
                item.IsSelected = true;
                item.SelectChildren(true);
            }
        }

        private void MarkModFilesAsUnknown(ExportModpackSelectionItem exportModpackSelectionItem)
        {
            // Only a direct child of the root that is a Directory named exactly "mods" is used. If
            // there is none, nothing is marked.
            var modsFolder = exportModpackSelectionItem.Children.FirstOrDefault(child => child.Type == FolderSelectionType.Directory && child.Name == "mods");
            if (modsFolder == null)
            {
                return;
            }

            // Only direct File children of the mods folder are marked. Files inside its subfolders
            // keep their current flag.
            foreach (var modFileItem in modsFolder.Children)
            {
                if (modFileItem.Type == FolderSelectionType.File)
                {
                    modFileItem.IsUnknown = true;
                }
            }
        }

        /// <summary>
        /// Try Creating Export Folder Setting Directory. If directory already exists it skips and the export can continue.
        /// </summary>
        private static void EnsureExportFolder()
        {
            try
            {
                // The export root comes from the application settings. A null value skips creation
                // entirely.
                var exportFolderPath = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ExportRoot);

                // An existing directory is left as it is, so calling this method again is
                // harmless.
                if (exportFolderPath != null && !Directory.Exists(exportFolderPath))
                {
                    Directory.CreateDirectory(exportFolderPath);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so GetExportTreeAsync still returns the
                // tree even when the folder cannot be created.
                Logger.Error(ex);
            }
        }
    }
}
