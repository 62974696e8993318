/*
 * Prepares and queues exports of Minecraft game instances. GetExportTreeAsync loads an instance
 * from the repository and builds a selection tree from its install folder. It then preselects the
 * usual content folders, refreshes mod file availability, and flags each mod file as valid,
 * invalid or unknown before converting the tree to a model. ExportInstance takes the tree a client
 * sends back, converts it to a selection item and hands it, with target path, package name and
 * version, to an export task placed on the Minecraft install task queue.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Logging;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Extensions;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.InstallTasks;
using Dratavo.Radium.Minecraft.Models;

namespace Dratavo.Radium.Minecraft.Export
{
    public sealed class MinecraftExportService : IMinecraftExportService
    {
        private readonly ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IGameInstanceService _gameInstanceService;
        private readonly IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;
        /// <summary>
        /// Taken once from the provider, so every export is queued on the same manager as the other
        /// Minecraft install tasks.
        /// </summary>
        private readonly InstallTaskManager _gameInstanceInstallTaskManager;

        public MinecraftExportService(
            ILogger logger,
            IGameInstanceRepository gameInstanceRepository,
            IGameInstanceService gameInstanceService,
            IInstallTaskManagerProvider installTaskManagerProvider,
            IMinecraftInstallTaskFactory minecraftInstallTaskFactory)
        {
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _gameInstanceService = gameInstanceService;
            _minecraftInstallTaskFactory = minecraftInstallTaskFactory;
            _gameInstanceInstallTaskManager = installTaskManagerProvider.MinecraftInstallTaskManager;
        }

        /// <summary>
        /// Returns as soon as the task is enqueued. The export work itself happens only when the
        /// install task manager runs the task.
        /// </summary>
        public void ExportInstance(string guid, ExportMinecraftInstanceRequest request)
        {
            _logger.Info($"Exporting game instance {guid}");

            MinecraftGameInstance gameInstance = _gameInstanceRepository.Get<MinecraftGameInstance>(guid);
            // The null-conditional chain yields a null selection when the request has no root
            // node, and that null is passed to the factory unchanged.
            var minecraftExportSelectionModel = request?.RootNode?.ToMinecraftExportSelectionItem();
            var minecraftInstanceExportInstallTask = _minecraftInstallTaskFactory.CreateMinecraftInstanceExportInstallTask(gameInstance, minecraftExportSelectionModel, request.TargetPath, request.PackageName, request.PackageVersion);

            _gameInstanceInstallTaskManager.Enqueue(minecraftInstanceExportInstallTask);
        }

        public async Task<MinecraftExportItemModel> GetExportTreeAsync(string minecraftGameInstanceId)
        {
            _logger.Info($"Getting game instance export items tree {minecraftGameInstanceId}");

            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(minecraftGameInstanceId);
            var installPath = instance.InstallPath;

            // A null tree from BuildTree becomes an exception, so callers never get a null tree
            // back.
            var selectionRoot = MinecraftExportSelectionModel.BuildTree(installPath) ?? throw new System.Exception("Failed getting modpack export tree");
            // These folders start selected together with all their children. A folder that is not
            // in the install is skipped.
            SelectFolder(selectionRoot, "mods");
            SelectFolder(selectionRoot, "resourcepacks");
            SelectFolder(selectionRoot, "shaderpacks");
            SelectFolder(selectionRoot, "config");

            // mark mod files as unknown until their project IDs are confirmed
            await _gameInstanceService.UpdateInstalledFileAvailabilityAsync((instance));
            // Availability is refreshed first because the loop below reads IsAvailable and
            // FileStatus. Mod files that no installed mod matches stay flagged unknown.
            MarkModFilesAsUnknown(selectionRoot);

            // mark valid mod files
            foreach (var installedMod in instance.InstalledMods)
            {
                var modFile = installedMod.InstalledFile;
                if (modFile == null) continue;

                var filePath = Path.Combine(installedMod.FullPath.ToString(), installedMod.FileNameOnDisk);
                // Matches by exact string equality on Path across all nested items.
                // SingleOrDefault throws if two items share the same path.
                var item = selectionRoot.Children.SelectNestedChildren(t => t.Children).SingleOrDefault(t => t.Path == filePath);

                if (item != null)
                {
                    item.IsSelected = true;
                    // For example, an unavailable file whose status is NotModerated still counts
                    // as valid.
                    item.IsValid = modFile.IsAvailable || modFile.FileStatus == Domain.Mods.ProjectFileStatus.NotModerated;
                    item.IsUnknown = false;
                }
            }

            // A failure here is logged inside EnsureExportFolder and does not prevent the tree
            // from being returned.
            EnsureExportFolder();
            // For example, with 40 nested items of which one has IsValid false, the count is 1 and
            // the root becomes invalid.
            selectionRoot.IsValid = selectionRoot.Children.SelectNestedChildren(t => t.Children).Count(c => c.IsValid.Equals(false)).Equals(0);
            return selectionRoot.ToMinecraftExportItemModel();
        }

        /// <summary>
        /// Takes the first item with this name at any depth, not only at the top level.
        /// </summary>
        private void SelectFolder(MinecraftExportSelectionItem minecraftExportSelectionItem, string folderName)
        {
            var folder = minecraftExportSelectionItem.Children.SelectNestedChildren(t => t.Children, true).FirstOrDefault(t => t.Name == folderName);
            if (folder != null)
            {
                folder.IsSelected = true;
                folder.SelectChildren(true);
            }
        }

        /// <summary>
        /// Only the top-level mods folder's direct file children are flagged. Files in subfolders
        /// of mods keep their flags.
        /// </summary>
        private void MarkModFilesAsUnknown(MinecraftExportSelectionItem minecraftExportSelectionItem)
        {
            var modsFolder = minecraftExportSelectionItem.Children.FirstOrDefault(child => child.Type is FolderSelectionType.Folder && child.Name == "mods");
            if (modsFolder == null)
            {
                return;
            }

            foreach (var child in modsFolder.Children)
            {
                if (child.Type == FolderSelectionType.File)
                {
                    child.IsUnknown = true;
                }
            }
        }

        /// <summary>
        /// Because the method is static, it logs through the static Logger. Errors from reading the
        /// setting or creating the directory are logged and swallowed, and a null setting skips
        /// creation.
        /// </summary>
        private static void EnsureExportFolder()
        {
            // Ensure export folder created
            try
            {
                var exportRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ExportRoot);
                if (exportRoot != null && !Directory.Exists(exportRoot))
                {
                    Directory.CreateDirectory(exportRoot);
                }
            }
            catch (System.Exception e)
            {
                Dratavo.Logging.Logger.Error(e);
            }
        }
    }
}
