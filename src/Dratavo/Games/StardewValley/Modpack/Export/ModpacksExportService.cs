/*
 * Builds the tree of files a user can pick from when exporting a Stardew Valley modpack instance,
 * and runs the export itself. GetExportTreeAsync loads the instance and builds a tree from its
 * install path. It preselects the mods folder, refreshes each installed file's availability from
 * the project repository, flags mod folders no installed project module accounts for, and marks
 * each installed project's file node as selected and valid or invalid. The tree then goes back to
 * the caller as ExportModpackItem nodes. ExportModpack converts the edited tree back into
 * selection items, which the export task takes as its manifest; the task runs on the addon install
 * queue and the call waits until it finishes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.InstallTasks;

namespace Dratavo.Games.StardewValley.Modpack.Export
{
    /// <inheritdoc cref="IModpacksExportService"/>
    [SuppressMessage("ReSharper", "ClassWithVirtualMembersNeverInherited.Global", Justification = "This ignore exists because Autofac must be able to subclass this class to make it's proxy. This class does not have to define any virtual methods as ReSharper assumes. Making this sealed would make sense, but the warning then results in an impossible to fix compile error")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "The class is instantiated by autofac")]
    internal class ModpacksExportService : IConcreteModpacksExportService
    {
        /// <inheritdoc />
        public GameId GameId { get; } = GameId.StardewValley;

        /// <summary>
        /// The task manager is read once from the provider's AddonInstallTaskManager, so exports go
        /// through the same queue as the other tasks that manager runs.
        /// </summary>
        public ModpacksExportService(ILogger logger,
                                     IModpackInstanceRepository modpackInstanceRepository,
                                     IProjectRepository projectRepository,
                                     IInstallTaskManagerProvider installTaskManagerProvider,
                                     IModpackTaskFactory modpackInstallTaskFactory)
        {
            this._logger = logger;
            _modpackInstanceRepository = modpackInstanceRepository;
            this._projectRepository = projectRepository;
            this._modpackInstallTaskFactory = modpackInstallTaskFactory;
            this._modpackInstanceInstallTaskManager = installTaskManagerProvider.AddonInstallTaskManager;
        }

        private readonly ILogger _logger;

        private readonly IModpackInstanceRepository _modpackInstanceRepository;

        private readonly IModpackTaskFactory _modpackInstallTaskFactory;

        private readonly IProjectRepository _projectRepository;

        private readonly InstallTaskManager _modpackInstanceInstallTaskManager;

        /// <inheritdoc />
        public async Task ExportModpack(ExportModpackCommand command, string operationId = null)
        {
            this._logger.Info($"Exporting game instance {command?.ModpackId}");

            var instance = this._modpackInstanceRepository.GetModpack(command?.ModpackId);

            // The client tree is converted recursively; the resulting manifest is what the export
            // task uses to decide which files go into the package.
            var manifest = this.ToModpackExportSelectionItem(command?.RootNode);

            // This includes the mods folder. Creates a zip with only the files selected in
            // the export dialog.
            var exportInstallTask =
                this._modpackInstallTaskFactory.CreateExportModpackTask(instance.InstallDirectory.FullName,
                                                                             instance.GameId,
                                                                             instance.InstalledProjects,
                                                                             instance.Id,
                                                                             manifest,
                                                                             command.TargetPath,
                                                                             command.PackageName,
                                                                             command.PackageVersion,
                                                                             instance.ProfileImagePath,
                                                                             operationId: operationId);
            // The task must be enqueued before it is awaited, because the manager runs it; the
            // await below makes this method return only once the export has completed.
            this._modpackInstanceInstallTaskManager.Enqueue(exportInstallTask);

            // Wait for the installation complete
            await exportInstallTask.WaitForCompletionAsync();
        }

        /// <inheritdoc />
        public async Task<ExportModpackItem> GetExportTreeAsync(string modpackInstanceId)
        {
            this._logger.Info($"Getting game instance export items tree {modpackInstanceId}");

            var instance = this._modpackInstanceRepository.GetModpack(modpackInstanceId);

            // A null tree means the install path could not be read, and the export cannot go on
            // without it.
            var selectionRoot = ExportModpackSelectionItem.ExportModpackSelectionModel.BuildTree(instance.InstallPath);
            if (selectionRoot == null)
            {
                throw new Exception("Failed getting modpack export tree");
            }

            // Preselects the first node named "mods" and its descendants before the per-project
            // checks below adjust individual file nodes.
            this.SelectFolder(selectionRoot, "mods");

            // Must run before the loop below, because the loop reads IsAvailable from the
            // refreshed installed files to decide validity.
            await this.UpdateInstalledFileAvailabilityAsync(instance);
            this.MarkNonLandezoProjectsAsUnknown(instance, selectionRoot);

            foreach (var project in instance.InstalledProjects
                .Where(project => project.InstalledFile != null))
            {
                var file = project.InstalledFile;

                // The combined path must equal a node's Path exactly. For example, a mods
                // directory C:\Game\mods and FileNameOnDisk Foo.zip look for the node
                // C:\Game\mods\Foo.zip. SingleOrDefault throws if two nested nodes share that
                // path.
                var filePath = Path.Combine(instance.ModsDirectory.FullName, project.FileNameOnDisk);
                var fileNode = selectionRoot.Children.SelectNestedChildren(t => t.Children)
                                          .SingleOrDefault(t => t.Path == filePath);

                if (fileNode is not null)
                {
                    fileNode.IsSelected = true;
                    // A file still in FileSanitization counts as valid even when it is not marked
                    // available.
                    fileNode.IsValid = file.IsAvailable || file.FileStatus is ProjectFileStatus.FileSanitization;
                }
            }

            EnsureExportFolder();
            // The root is valid only when no nested node has IsValid false, so one invalid file
            // anywhere marks the whole export as invalid.
            selectionRoot.IsValid = selectionRoot.Children.SelectNestedChildren(t => t.Children)
                                                   .Count(c => c.IsValid.Equals(false)).Equals(0);

            return this.ToExportModpackItem(selectionRoot);
        }

        /// <inheritdoc />
        public async Task UpdateInstalledFileAvailabilityAsync(ModpackInstance modpackInstance)
        {
            // Projects are refreshed for every installed ModID first, so the file records fetched
            // next reflect that update.
            var modIds = modpackInstance.InstalledProjects.Select(addon => addon.ModID).ToArray();
            await this._projectRepository.UpdateProjectsAsync(modIds, false);
            var filePairs = this.GetInstanceInstalledModFilePairs(modpackInstance);

            var allFiles = await this._projectRepository.GetProjectFilesAsync(filePairs);

            // ToDictionary throws if the repository returns two files with the same Id.
            var filesById = allFiles.ToDictionary(x => x.Id, x => x);

            this._logger.Info($"Updating game instance {modpackInstance.Id} - {modpackInstance.Name} installed files availability status");


            // After files update we'll see updated availability status.
            foreach (var installedMod in modpackInstance.InstalledProjects)
            {
                // Mods with no installed file, or with a file lacking an Id, cannot be matched and
                // keep their current availability.
                if (installedMod.InstalledFile?.Id == null)
                {
                    this._logger.Error($"Skipping mod {installedMod.GetDebugInfo()} file availability status update. since it has not installed file id");
                    continue;
                }

                if (!filesById.TryGetValue(installedMod.InstalledFile.Id, out var modFile))
                {
                    this._logger.Error($"Skipping mod {installedMod.GetDebugInfo()} file availability status update. since we can't find its mod file");
                    continue;
                }

                // A key present with a null value is logged as not found; the assignment below
                // then marks the file unavailable.
                if (modFile == null)
                {
                    this._logger.Warn($"ModFile: '{installedMod.FileNameOnDisk} ({installedMod.InstalledFile?.Id})' for Mod {installedMod.GetDebugInfo()} was not found");
                }
                else if (!modFile.IsAvailable)
                {
                    this._logger.Warn($"ModFile: '{installedMod.FileNameOnDisk} ({installedMod.InstalledFile?.Id})' for Mod {installedMod.GetDebugInfo()} is marked as unavailable");
                }

                // The property pattern yields true only for a non-null file that is available, so
                // both the null and the unavailable cases store false.
                installedMod.InstalledFile.IsAvailable = modFile is { IsAvailable: true };
            }
        }

        /// <summary>
        /// Only the direct children of the top-level "mods" folder are checked. Each child gets
        /// IsUnknown true unless its path contains a module folder path of an installed project.
        /// </summary>
        private void MarkNonLandezoProjectsAsUnknown(ModpackInstance instance, ExportModpackSelectionItem selectionRoot)
        {
            var modsDirectoryName = instance.ModsDirectory.FullName;
            // Without a top-level mods folder there is nothing to classify, and IsUnknown flags
            // are left as built.
            var modsFolder = selectionRoot.Children.FirstOrDefault(child => child.Type == FolderSelectionType.Folder && child.Name == "mods");
            if (modsFolder is null)
            {
                return;
            }

            // We want to mark anything not Managed by the LandeZo Client with a unknown icon
            string[] landezoProjectPaths = instance.InstalledProjects
                .Where(project => project.InstalledFile != null)
                .Select(project => project.InstalledFile.Modules.Select(module =>
                {
                    // Disabled projects sit in folders prefixed with ".disabled ". For example,
                    // module Foo in C:\Game\mods is expected at C:\Game\mods\.disabled Foo while
                    // disabled and at C:\Game\mods\Foo while enabled.
                    if (project.IsEnabled)
                    {
                        return Path.Combine(modsDirectoryName, module.Foldername);
                    }
                    return Path.Combine(modsDirectoryName, ".disabled " + module.Foldername);
                }))
                .SelectMany(x => x)
                .Distinct()
                .ToArray();

            foreach (var child in modsFolder.Children)
            {
                var isUnknown = true;
                foreach (var landezoProjectPath in landezoProjectPaths)
                {
                    // Contains is a substring test, so any child path that includes one of the
                    // module paths is treated as managed.
                    if (child.Path.Contains(landezoProjectPath))
                    {
                        isUnknown = false;
                        break;
                    }
                }

                child.IsUnknown = isUnknown;
            }
        }

        /// <summary>
        /// Builds the (ModID, file Id) pairs the repository needs to fetch file records, leaving
        /// out addons without an installed file so the lookup gets only usable ids.
        /// </summary>
        private IEnumerable<ModFilePair> GetInstanceInstalledModFilePairs(ModpackInstance modpackInstance)
        {
            var result = new List<ModFilePair>();
            foreach (var addon in modpackInstance.InstalledProjects)
            {
                if (addon.InstalledFile is null)
                {
                    this._logger.Error($"InstalledAddon {addon.GetDebugInfo()} has null InstalledFile");
                    continue;
                }
                result.Add(new ModFilePair(addon.ModID, addon.InstalledFile.Id));
            }

            return result;
        }

        private void SelectFolder(ExportModpackSelectionItem exportModpackSelectionItem, string folderName)
        {
            // The match is the first nested node whose Name equals folderName; if there is none,
            // the tree stays unchanged.
            var modsFolder = exportModpackSelectionItem.Children.SelectNestedChildren(t => t.Children, true)
                .FirstOrDefault(t => t.Name == folderName);

            if (modsFolder is null)
            {
                return;
            }
            modsFolder.IsSelected = true;
            // Selection is also pushed down through SelectChildren, so the folder's contents start
            // out selected.
            modsFolder.SelectChildren(true);
        }

        /// <summary>
        /// Creates the configured export root when a path is set but missing. Any error is logged
        /// and swallowed, so building the export tree still succeeds.
        /// </summary>
        private static void EnsureExportFolder()
        {
            try
            {
                var exportRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ExportRoot);
                if (exportRoot != null && !Directory.Exists(exportRoot))
                {
                    Directory.CreateDirectory(exportRoot);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Recursively copies the client tree into selection items, keeping selection, disabled,
        /// validity and distribution flags for every node.
        /// </summary>
        private ExportModpackSelectionItem ToModpackExportSelectionItem(ExportModpackItem root)
        {
            var item = new ExportModpackSelectionItem(root.Name, root.Path)
            {
                IsSelected = root.IsSelected,
                IsDisabled = root.IsDisabled,
                IsValid = root.IsValid,
                AllowModDistribution = root.AllowModDistribution,
                Children = root.Children.Select(this.ToModpackExportSelectionItem).ToList()
            };

            return item;
        }

        /// <summary>
        /// Maps a selection node and its subtree to the client model. A null node maps to null, and
        /// fileEnvironmentType is always passed as null here.
        /// </summary>
        private ExportModpackItem ToExportModpackItem(ExportModpackSelectionItem item)
        {
            return item is null
                ? null
                : new ExportModpackItem(
                    item.Name,
                    item.Path,
                    item.IsSelected,
                    item.IsDisabled,
                    item.ExportDisabledReason,
                    item.IsValid,
                    item.IsUnknown,
                    fileEnvironmentType: null,
                    item.AllowModDistribution,
                    this.ToExportModpackItems(item.Children));
        }

        /// <summary>
        /// Null results are filtered out, so the returned child arrays never contain null entries.
        /// </summary>
        private ExportModpackItem[] ToExportModpackItems(IEnumerable<ExportModpackSelectionItem> items)
        {
            return items
                   .Select(this.ToExportModpackItem)
                   .Where(o => o != null)
                   .ToArray();
        }
    }
}
