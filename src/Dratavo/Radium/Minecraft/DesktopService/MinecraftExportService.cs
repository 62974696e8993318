/*
 * Builds a selectable tree of a Minecraft game instance's files for export, and queues export jobs
 * for a chosen selection. Both public methods first load the instance by id from the repository.
 * GetExportTreeAsync builds the tree from the install path and preselects the mods, resourcepacks
 * and config folders. It then refreshes the installed files' availability and flags each installed
 * mod's file before computing whether the whole tree is valid. ExportInstance turns the request's
 * node tree back into selection items and enqueues a task on the Minecraft install task manager,
 * so the export runs after the call returns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.DesktopService.Extensions;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.Models;

namespace Dratavo.Radium.Minecraft.DesktopService
{
    public sealed class MinecraftExportService : IMinecraftExportService
    {
        private readonly ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IGameInstanceService _gameInstanceService;
        /// <summary>
        /// Minecraft-specific queue taken from the provider; every export task goes here.
        /// </summary>
        private readonly InstallTaskManager _gameInstanceInstallTaskManager;

        public MinecraftExportService(
            ILogger logger,
            IGameInstanceRepository gameInstanceRepository,
            IGameInstanceService gameInstanceService,
            IInstallTaskManagerProvider installTaskManagerProvider)
        {
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _gameInstanceService = gameInstanceService;
            _gameInstanceInstallTaskManager = installTaskManagerProvider.MinecraftInstallTaskManager;
        }

        public void ExportInstance(string guid, ExportMinecraftInstanceRequest request)
        {
            _logger.Info("Exporting game instance " + guid);

            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(guid);
            var task = new MinecraftInstanceExportInstallTask(instance, request?.RootNode?.ToMinecraftExportSelectionItem(), request.TargetPath, request.PackageName, request.PackageVersion);

            // Only queues the task; the export itself has not run when this method returns.
            _gameInstanceInstallTaskManager.Enqueue(task);
        }

        public async Task<MinecraftExportItemModel> GetExportTreeAsync(string minecraftGameInstanceId)
        {
            _logger.Info("Getting game instance export items tree " + minecraftGameInstanceId);

            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(minecraftGameInstanceId);
            // BuildTree yields a sequence, and only its first top-level entry serves as the root.
            var selectionRoot = MinecraftExportSelectionModel.BuildTree(instance.InstallPath).FirstOrDefault();

            if (selectionRoot == null)
            {
                throw new Exception("GetMinecraftExportTree(): No files/folders in export source.");
            }

            // Select certain folders
            SelectFolder(selectionRoot, "mods");
            // Each folder's subtree is selected before the mod loop, which can then set finer
            // flags on individual files.
            SelectFolder(selectionRoot, "resourcepacks");
            SelectFolder(selectionRoot, "config");

            // Update the available state of the addons to show any currently updated files
            await _gameInstanceService.UpdateInstalledFileAvailabilityAsync(instance);

            foreach (var installedMod in instance.InstalledMods)
            {
                // Mods without an installed file record are left with whatever state the tree
                // builder gave them.
                if (installedMod.InstalledFile == null)
                {
                    continue;
                }

                // Matching against tree items is exact string equality, so the combined path must
                // match the Path the tree builder produced character for character.
                var filePath = System.IO.Path.Combine(installedMod.FullPath.ToString(), installedMod.FileNameOnDisk);

                // SingleOrDefault throws if two descendants share the same path.
                var minecraftExportSelectionItem = selectionRoot.Children.SelectNestedChildren(t => t.Children).SingleOrDefault(t => t.Path == filePath);
                if (minecraftExportSelectionItem != null)
                {
                    minecraftExportSelectionItem.IsSelected = true;
                    // The item is disabled only for mods in category section 6 whose file is
                    // available or self-ignored; IsValid below applies the same file test to every
                    // category.
                    minecraftExportSelectionItem.IsDisabled = installedMod.CategorySection.Id == 6 &&
                                                              (installedMod.InstalledFile.IsAvailable ||
                                                               installedMod.InstalledFile.FileStatus ==
                                                               Domain.Mods.ProjectFileStatus.
                                                                   SelfIgnored);
                    minecraftExportSelectionItem.IsValid = installedMod.InstalledFile.IsAvailable ||
                                                           installedMod.InstalledFile.FileStatus ==
                                                           Domain.Mods.ProjectFileStatus.SelfIgnored;
                    // The item is no longer unknown because it was matched to an installed mod.
                    minecraftExportSelectionItem.IsUnknown = false;
                }
            }

            // Creating the export root here is a side effect of building the tree.
            EnsureExportFolder();

            // The root is valid only if no descendant is invalid; for example, one invalid item
            // among three gives a count of 1, so the root becomes invalid.
            selectionRoot.IsValid = selectionRoot.Children.SelectNestedChildren(t => t.Children).Count(c => c.IsValid.Equals(false))
                .Equals(0);

            return selectionRoot.ToMinecraftExportItemModel();
        }

        private void SelectFolder(MinecraftExportSelectionItem minecraftExportSelectionItem, string folderName)
        {
            // Searches all descendants, so the first folder with this name at any depth is taken.
            var folder = minecraftExportSelectionItem.Children.SelectNestedChildren(t => t.Children)
                .FirstOrDefault(t => t.Name == folderName);

            if (folder != null)
            {
                folder.IsSelected = true;
                // Selects the folder's descendants as well as the folder itself.
                folder.SelectChildren(true);
            }
        }

        /// <summary>
        /// Assumes the export root exists in settings and creates it if it is non null & doesn not exist.
        /// </summary>
        private static void EnsureExportFolder()
        {
            try
            {
                // Any failure here is logged through the static Logger and swallowed, so
                // GetExportTreeAsync still returns the tree.
                var exportRootPath = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ExportRoot);

                if (exportRootPath != null && !System.IO.Directory.Exists(exportRootPath))
                {
                    System.IO.Directory.CreateDirectory(exportRootPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
