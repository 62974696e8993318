/*
 * Installs a Minecraft modpack from an extracted archive into a game instance, running as an
 * install task that drives child tasks. OnRunAsync reads the manifest, resolves the mod loader,
 * updates the instance, runs the base Minecraft install, validates the manifest's projects and
 * pulls their required dependencies recursively, installs the mod loaders, copies the overrides
 * folder, and then installs each child file before saving the instance to disk. The parsed
 * manifest is stored in _manifest by OnRunAsync and read by every later step, so those steps
 * depend on running after it is set. World handling links the overrides step to the downloads:
 * applying the user's world choice records which worlds the overrides add, and the download loop
 * reads that list when deciding whether to skip a world project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Analytics;
using Dratavo.Domain.Games;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Minecraft.Analytics;
using Dratavo.Games.Minecraft.Events;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;

namespace Dratavo.Games.Minecraft.Installers
{
    public class MinecraftModpackInstallerProvider : ModpackInstallerProvider
    {
        private static readonly LogCategory Logger = new LogCategory("MinecraftModpackInstallerProvider");

        /// <summary>
        /// The modpack's own add-on record. It may be null; it is only read through null checks,
        /// for the status text, the analytics IDs and the parent ID given to child install tasks.
        /// </summary>
        private readonly AddonInstance _addonInstance;

        /// <summary>
        /// Null until OnRunAsync parses it; the validation, overrides and download steps all read
        /// it and assume it is set.
        /// </summary>
        private MinecraftModpackManifest _manifest;

        /// <summary>
        /// The extracted modpack folder passed in as the source; both the manifest JSON and the
        /// overrides folder are read from here.
        /// </summary>
        private readonly DirectoryInfo _installDirectory;

        /// <summary>
        /// Optional. When null, GetFileBackupPath returns null, so no local backup copy of a mod is
        /// offered to ResolveLocalModSourcePath.
        /// </summary>
        private readonly DirectoryInfo _backupDirectory;

        private readonly MinecraftGameInstance _gameInstance;

        private readonly bool _allowModloaderlessInstalls;

        /// <summary>
        /// Stays empty unless a world choice was given. ApplyWorldChoiceToOverridesAsync fills it
        /// during the overrides step, and the later download loop reads it through
        /// ExistingWorldsWrittenBy, so the overrides must be applied before the downloads.
        /// </summary>
        private IReadOnlyCollection<string> _worldsAddedByOverrides = Array.Empty<string>();

        /// <summary>
        /// Never null after construction, because the constructor substitutes an empty array.
        /// </summary>
        private readonly IReadOnlyList<string> _excludedFiles;

        /// <summary>
        /// Three states: null means no world choice was made and worlds are left alone, true
        /// replaces installed worlds, and false keeps them.
        /// </summary>
        private readonly bool? _replaceExistingWorlds;

        private IInstallModpackService _installModpackService;

        private readonly IInstalledProjectVerifier _installedProjectVerifier;

        private IAnalyticsService _analyticsService;

        private readonly IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;

        private readonly IProjectRepository _projectRepository;

        public MinecraftModpackInstallerProvider(
            IInstallModpackService installModpackService,
            IAnalyticsService analyticsService,
            IMinecraftInstallTaskFactory minecraftInstallTaskFactory,
            IProjectRepository projectRepository,
            IInstalledProjectVerifier installedProjectVerifier,
            IInstallTask installTask,
            DirectoryInfo source,
            AddonInstance addonInstance,
            MinecraftGameInstance instance,
            DirectoryInfo backupDirectory,
            ModpackInstallOptions options = ModpackInstallOptions.None,
            bool allowModloaderlessInstalls = false,
            IReadOnlyList<string> excludedFiles = null,
            bool? replaceExistingWorlds = null)
            : base(installTask, null, ModpackInstallOptions.None)
        {
            // The base constructor receives null and None; the real options and instance are then
            // written into the inherited fields here.
            _options = options;
            _instance = instance;
            // The same object is held twice: as the inherited _instance, which the
            // MinecraftGameInstance property casts back, and as the typed _gameInstance.
            _gameInstance = instance;
            _installModpackService = installModpackService;
            _installedProjectVerifier = installedProjectVerifier;
            _allowModloaderlessInstalls = allowModloaderlessInstalls;
            _installDirectory = source;
            _backupDirectory = backupDirectory;
            _addonInstance = addonInstance;
            _analyticsService = analyticsService;
            _minecraftInstallTaskFactory = minecraftInstallTaskFactory;
            _projectRepository = projectRepository;
            _excludedFiles = excludedFiles ?? Array.Empty<string>();
            _replaceExistingWorlds = replaceExistingWorlds;

            // This check runs only after every field has been assigned, so a null instance fails
            // construction with ArgumentNullException.
            if (_instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }
        }

        /// <summary>
        /// Recasts the inherited field. The constructor stores a MinecraftGameInstance there, so
        /// the result is null only when the instance itself was null.
        /// </summary>
        private MinecraftGameInstance MinecraftGameInstance => _instance as MinecraftGameInstance;

        /// <summary>
        /// Parses the manifest from disk again on every call instead of reading _manifest, so it
        /// can be used before OnRunAsync has run.
        /// </summary>
        public override IEnumerable<ManifestResource> GetManifestResources()
        {
            return GetManifest().Files;
        }

        protected override async Task<object> OnRunAsync()
        {
            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_ExtractingManifest, "Extracting manifest...");
            _manifest = GetManifest();

            // A null result means the manifest names no recognizable loader. It is fatal unless
            // modloader-less installs were allowed, in which case the pack is installed as a
            // vanilla profile.
            var modloader = await ModLoaderRepository.Instance.ConvertFromManifestModLoaderAsync(_manifest);
            if (modloader is null)
            {
                if (!_allowModloaderlessInstalls)
                {
                    throw new Exception("Failed to get mod loader from manifest");
                }

                Logger.Info($"No modloader found for modpack {_manifest.Name}. Assuming this is a Vanilla Profile");
            }

            // HasFlag is used here, so Update counts even when it is combined with other option
            // flags.
            bool isUpdate = _options.HasFlag(ModpackInstallOptions.Update);
            if (isUpdate && MinecraftGameInstance == null)
            {
                throw new Exception("Instance cannot be null for a update");
            }

            /**
             * Updating with an installed world and a modpack that has a version of that world. 
             * - Leave world: Ignore the world
             * - Replace world: Delete installed world and copy overrides. This way we do not have two worlds with similar names
             */
            var currentManifestFileList = _gameInstance.Manifest?.Files?.Select(file => file.FileID);
            var instance = MinecraftGameInstance;
            instance.UpdateFromManifest(_manifest);
            instance.InstallToken = Token;
            // With no loader found this passes null, which is the vanilla case.
            instance.ChangeModLoader(modloader);

            if (!isUpdate)
            {
                // The default sub-folders are created only on a fresh install; an update reuses
                // the folders that already exist.
                SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CreatingFolder, "Creating target folder...");
                instance.CreateDefaultSubFolders();
            }

            var minecraftTask = _minecraftInstallTaskFactory.CreateMinecraftInstallTask(this, instance);
            await RunChildAsync(minecraftTask);

            // Validation, which also fetches dependencies, runs after the base Minecraft task and
            // before any loader installer is started.
            await DoValidateManifestAsync();
            if (modloader is not null)
            {
                var modloaderTask = ModLoaderRepository.Instance.GetInstaller(this, modloader, instance);
                await RunChildAsync(modloaderTask);
            }

            if (instance.AdditionalModLoaders is not null)
            {
                // Every installer is built first and then run one at a time, in the order the
                // instance lists them.
                var installers = instance.AdditionalModLoaders.Select(modLoader => ModLoaderRepository.Instance.GetInstaller(this, modLoader, instance))
                    .ToArray();
                foreach (var installTask in installers)
                {
                    await RunChildAsync(installTask);
                }
            }

            // The overrides must be copied before the downloads, because the world choice applied
            // here fills the list that the download loop reads.
            await ApplyManifestOverridesAsync();
            await DoChildFileDownloadsAsync(currentManifestFileList);

            // The instance is persisted only after every step has succeeded. An exception from any
            // earlier step leaves it unsaved.
            instance.SaveToDisk();
            return null;
        }

        private MinecraftModpackManifest GetManifest()
        {
            // The Replace runs on the whole JSON text before parsing, so every occurrence of
            // "minecraftVersion" is read as "version".
            return Manifest.LoadJson<MinecraftModpackManifest>(ExtractManifestJson(_installDirectory.FullName).Replace("minecraftVersion", "version"));
        }

        private async Task DoValidateManifestAsync()
        {
            // A manifest with no files has nothing to validate, so no progress or status is
            // reported.
            if (_manifest.Files == null || !_manifest.Files.Any())
            {
                return;
            }

            SetStatus("Validating Manifest Files...", "Validating Manifest Files...");

            Progress = 0;
            var addonIDs = _manifest.Files.Select(p => p.ProjectID).ToList();
            // Refreshes every listed project in the repository first, so the lookups below can be
            // answered from stored data.
            await _projectRepository.UpdateProjectsAsync(addonIDs, true);
            var projectFilePairs = _manifest.Files.Select(file => new ModFilePair(file.ProjectID, file.FileID));
            // Project files are requested only when there is at least one pair.
            var modFiles = projectFilePairs == null || projectFilePairs.IsEmpty()
                ? null
                : await _projectRepository.GetProjectFilesAsync(projectFilePairs);

            if (modFiles == null || modFiles.IsEmpty())
            {
                Logger.Warn("GetAddonFiles() returned 0 results.");
                return;
            }

            // Any file whose project cannot be found in the repository stops the whole install
            // with an exception.
            foreach (var modFile in modFiles)
            {
                var project = await _projectRepository.GetProjectByIdAsync(modFile.ProjectId, true, false /* don't default use search */);

                if (project == null)
                {
                    _manifest.Files.Where(f => f.ProjectID == modFile.ProjectId).Select(af => af.FileID);
                    throw new Exception($@"Missing file for mod {modFile.ProjectId} in database. Aborting installation.");
                }
            }

            // The set starts with the manifest's own project IDs, so a dependency that the
            // manifest already lists is never fetched a second time.
            await FetchAllDependenciesAsync(modFiles, new HashSet<int>(addonIDs));

            Progress = 100;
        }

        /// <summary>
        /// Walks the dependency graph one level per call. Each level fetches the required
        /// dependencies of the given files and then recurses on those projects' default files.
        /// Every ID that is fetched is added to the shared set, so no project is fetched twice and
        /// the recursion ends once a level yields no new IDs.
        /// </summary>
        private async Task FetchAllDependenciesAsync(IEnumerable<ProjectFile> modFiles, ISet<int> alreadyFetchedModIds)
        {
            if (modFiles.IsEmpty())
            {
                return;
            }

            // Sometimes these mods come back in random order - causing a DB failure. Fetch all required dependency mods first.
            var dependencyModIds = GetDependencyModIds(modFiles, alreadyFetchedModIds);
            var dependencyMods = await FetchDependencyModsAsync(dependencyModIds, alreadyFetchedModIds);

            // Check for required dependencies that are not available
            if (dependencyMods.Any(x => x.DefaultFile == null))
            {
                var badDependency = dependencyMods.First(x => x.DefaultFile == null);
                throw new MissingDependencyFilesException($"Install failed. Unable to install the following addon dependency:\r\n\t'{badDependency.Name}' - {badDependency.Id}");
            }

            // For example, if mod A requires B and B requires C, the first level fetches B and the
            // next fetches C. At that point C's dependencies are all in the set, so the following
            // call returns at its empty check.
            await FetchAllDependenciesAsync(dependencyMods.Select(mod => mod.DefaultFile), alreadyFetchedModIds);
        }

        /// <summary>
        /// Collects the IDs of required dependencies only; optional and other relation types are
        /// ignored. The check skips any ID already in the set, including the manifest's own
        /// projects, not only true cycles. An ID shared by two files at the same level can be
        /// listed twice.
        /// </summary>
        private IEnumerable<int> GetDependencyModIds(IEnumerable<ProjectFile> modFiles, ISet<int> alreadyFetchedModIds)
        {
            var dependencyModIds = new List<int>();
            foreach (var modFile in modFiles)
            {
                foreach (var dependency in modFile.Dependencies.Where(d => d.Type == ProjectFileRelationType.RequiredDependency))
                {
                    if (alreadyFetchedModIds.Contains(dependency.AddonId))
                    {
                        Logger.Warn($"Detected circular dependency reference. Will not fetch mod {dependency.AddonId}.");
                        continue;
                    }

                    dependencyModIds.Add(dependency.AddonId);
                }
            }

            return dependencyModIds;
        }

        /// <summary>
        /// Each returned project has been added to the caller's set. The result can still contain a
        /// project with no default file; the caller checks for that and turns it into
        /// MissingDependencyFilesException.
        /// </summary>
        private async Task<IEnumerable<Project>> FetchDependencyModsAsync(IEnumerable<int> modsToFetch, ISet<int> alreadyFetchedModIds)
        {
            // A single refresh is done for the whole batch before the per-ID lookups below.
            await _projectRepository.UpdateProjectsAsync(modsToFetch.ToList(), false);

            var fetchedMods = new List<Project>();
            foreach (var modId in modsToFetch)
            {
                var project = await _projectRepository.GetProjectByIdAsync(modId, true, false /* don't default use search */);
                if (project == null || project.DefaultFile == null)
                {
                    Logger.Info($"Pre-fetching mod dependency {modId}");

                    // The same lookup is repeated once. Only a null project after this retry is
                    // fatal here; a missing default file is left for the caller to report.
                    project = await _projectRepository.GetProjectByIdAsync(modId, true, false /* don't default use search */);
                    if (project == null)
                    {
                        throw new Exception($"This modpack requires a dependency that is missing or no longer available. Missing Addon ID: {modId}");
                    }
                }

                fetchedMods.Add(project);
                alreadyFetchedModIds.Add(modId);
            }

            return fetchedMods;
        }

        private async Task ApplyManifestOverridesAsync()
        {
            try
            {
                // Nothing happens when the manifest names no overrides folder. A named folder that
                // is missing from the archive is only logged.
                if (!string.IsNullOrWhiteSpace(_manifest.Overrides))
                {
                    DirectoryInfo overridesDirectory = _manifest.GetOverridesDirectory(_installDirectory);

                    // move overrides to minecraft install dir
                    if (overridesDirectory.Exists)
                    {
                        SetStatus("Copying overrides...", "Copying overrides...");
                        // This has to run before the copy: depending on the choice, it removes
                        // either the packed world or the installed one, so the copy does not merge
                        // two versions of the same world.
                        await ApplyWorldChoiceToOverridesAsync(overridesDirectory);

                        // Files in the overrides overwrite files already in the install directory,
                        // except those listed in _excludedFiles.
                        await CopyFolderAsync(
                            overridesDirectory,
                            MinecraftGameInstance.InstallDirectory,
                            Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CopyingOverrideMask,
                            overwrite: true,
                            reportsStatus: ProgressReportType.NumericOnly,
                            excludedFiles: _excludedFiles);

                        var overrideFiles = new List<string>();

                        // Only files inside top-level subfolders are recorded. Files placed
                        // directly in the overrides root, and the contents of folders in
                        // UpgradePreserveFolders, are left out of ModpackOverrides.
                        foreach (var dir in overridesDirectory.EnumerateDirectories("*", SearchOption.TopDirectoryOnly))
                        {
                            if (MCConstants.UpgradePreserveFolders.Contains(dir.Name))
                            {
                                Logger.Info($"Skipping overrides folder for later updgrade: {dir.FullName}");
                                continue;
                            }

                            // Paths are stored relative to the overrides root, for example
                            // "config/mod.cfg".
                            var filesInDir = dir.EnumerateFiles("*", SearchOption.AllDirectories)
                                .Select(p => p.GetRelativePath(overridesDirectory));

                            overrideFiles.AddRange(filesInDir);
                        }

                        _gameInstance.ModpackOverrides = overrideFiles.ToArray();

                        SetStatus(
                            Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_RemovingOverrideMask.FormatWith(_addonInstance != null ? _addonInstance.Name : "Unknown"),
                            "Removing overrides...");
                        // The extracted overrides folder is deleted once its contents have been
                        // copied and listed.
                        await DeleteFolderAsync(overridesDirectory, reportsStatus: ProgressReportType.NumericOnly);
                    }
                    else
                    {
                        Logger.Info("Overrides specified in manifest but no folder exists in archive...skipping");
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown unchanged, so the install still fails.
                Logger.Error(ex, "Cannot unpack manifest items");
                throw;
            }
        }

        /// <summary>
        /// Reconciles the user's world choice (<see cref="_replaceExistingWorlds"/>) with the worlds
        /// in the modpack overrides - must run before the overrides are copied.
        ///
        /// Keeping the installed world removes the overriding copy from the overrides; replacing it
        /// deletes the installed world so the copy from the overrides takes its place.
        /// </summary>
        private async Task ApplyWorldChoiceToOverridesAsync(DirectoryInfo overridesDirectory)
        {
            // With no choice made, _worldsAddedByOverrides stays empty and no world is deleted.
            if (_replaceExistingWorlds == null)
            {
                return;
            }

            _worldsAddedByOverrides = ExistingWorlds.AddedByOverrides(overridesDirectory, SavesDirectory);
            var overrideWorlds = ExistingWorlds.InOverrides(overridesDirectory, SavesDirectory);

            // For each world that appears in both the overrides and the saves folder, true deletes
            // the installed copy so the packed one replaces it, and false deletes the packed copy
            // so the installed one survives the copy.
            await DeleteWorldsAsync(overrideWorlds.Select(world => _replaceExistingWorlds.Value ? world.Destination : world.Packed));
        }

        private IReadOnlyList<DirectoryInfo> ExistingWorldsWrittenBy(Project project, ProjectFile file, DirectoryInfo installPath)
        {
            // Returns nothing unless a world choice exists, the project's category is a world
            // category and the file declares modules. Only world projects can trigger the
            // keep-world skip.
            if (_replaceExistingWorlds is null || !ExistingWorlds.IsWorld(project.CategorySection) || file.Modules is null)
            {
                return Array.Empty<DirectoryInfo>();
            }

            // The module folder names are checked under the install path, with the worlds that the
            // overrides added passed along as well.
            return ExistingWorlds.WrittenBy(file.Modules.Select(module => module.Foldername), installPath, _worldsAddedByOverrides);
        }

        private async Task DeleteWorldsAsync(IEnumerable<DirectoryInfo> worlds)
        {
            foreach (var world in worlds)
            {
                // Refresh is needed because a DirectoryInfo caches Exists. A world removed after
                // the object was created would otherwise still appear to exist.
                world.Refresh();
                if (!world.Exists)
                {
                    continue;
                }

                Logger.Info($"Deleting world {world.FullName}");
                await DeleteFolderAsync(world, reportsStatus: ProgressReportType.NumericOnly);
            }
        }

        /// <summary>
        /// Installs every manifest file in order, skipping files whose hash already matches and
        /// world files the user chose to keep. Progress is weighted by file size across the whole
        /// pack. The IDs from the previous manifest let the install service reuse local copies of
        /// mods. An analytics summary is sent at the end.
        /// </summary>
        private async Task DoChildFileDownloadsAsync(IEnumerable<int> currentManifestFileList)
        {
            if (_manifest.Files == null || !_manifest.Files.Any())
            {
                return;
            }

            var unavailableList = new List<string>();
            var total = _manifest.Files.Count;
            var current = 0;
            var modpackUpdateAnalytics = new ModpackUpdateSummaryEvent(
                _addonInstance?.ModID,
                _gameInstance.BaseModLoader?.Type,
                _manifest.Version,
                _options == ModpackInstallOptions.Update ? _gameInstance.ModpackFileID : null,
                _addonInstance?.InstalledFile?.Id,
                _options == ModpackInstallOptions.Update);

            var addonIds = _manifest.Files.Select(p => p.ProjectID).ToList();
            // A batched refresh, so that ResolveModpackFilesAsync can mostly read prefetched
            // project data.
            await _projectRepository.UpdateProjectsAsync(addonIds, false);

            /**
             * Resolving every file up front (from the now-prefetched project store, falling back to
             * an individual fetch only for those missing from it) gives the entire modpack its full
             * size budget before any file is installed.
             */
            var resolvedFiles = await ResolveModpackFilesAsync();

            // Example: files of 3 MB, 0 bytes and unknown size weigh 3145728, 1048576 and 1048576,
            // giving a budget of 5242880.
            var budget = new DownloadBudget(resolvedFiles.Sum(r => r.Weight));
            var progressCoordinator = new DownloadProgressCoordinator(budget, percent => Progress = percent);

            void ReportModpackProgress(long currentFileReceived, long currentFileWeight)
            {
                Token.SetAggregateDownloadBytes(budget.DownloadedBytes(currentFileReceived, currentFileWeight), budget.TotalBytes);
            }

            // Reports zero bytes against the full total before any file starts, so the aggregate
            // is known from the outset.
            ReportModpackProgress(0, 0);
            Progress = 0;

            foreach (var resolvedFile in resolvedFiles)
            {
                CheckCancellation();

                var file = resolvedFile.File;
                var fileWeight = resolvedFile.Weight;

                var currentFileNum = ++current;
                var modProject = resolvedFile.Project;

                // A project that could not be resolved aborts the install with
                // UnableToRetrieveAddonFile, carrying the project ID.
                if (modProject == null)
                {
                    throw new InstallTaskFailedException(new Exception(), new ModpackInstallCompletedEventArgs(null, ModpackInstallCode.UnableToRetrieveAddonFile, file.ProjectID.ToString()));
                }

                string status = Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_ModInstallMask.FormatWith(currentFileNum, total, modProject.Name);
                Token.SetStatus(status, status);

                var childAddonFile = resolvedFile.AddonFile;

                if (childAddonFile is null)
                {
                    string fileIds = $"{file.FileID}, Project ID: {file.ProjectID}";

                    throw new InstallTaskFailedException(new Exception(), new ModpackInstallCompletedEventArgs(null, ModpackInstallCode.CannotFindChildAddon, fileIds));
                }

                if (modProject.CategorySection == null)
                {
                    throw new Exception($"Installation of child project '{modProject.Name}' is not supported");
                }

                // Unavailable files are still installed; they are only collected and logged as a
                // warning after the loop.
                if (!childAddonFile.IsAvailable)
                {
                    var unavailableFilePath = $"Project: {modProject.Id} File: {childAddonFile.Id}  FileName: {childAddonFile.FileName} FileStatus: {childAddonFile.FileStatus}";
                    unavailableList.Add(unavailableFilePath);
                }

                // A non-null result means the mod is installed from this local path instead of
                // being downloaded.
                var localSourceFilePath = _installModpackService.ResolveLocalModSourcePath(GetFileBackupPath(childAddonFile.FileName), currentManifestFileList, file.FileID, childAddonFile);
                var useModLocalSource = localSourceFilePath != null;

                var existingMod = _gameInstance.GetInstalledModByModId(modProject.Id);
                // A mod that is already installed is adapted from its installed record; otherwise
                // the project data is used.
                var projectAdapter = existingMod != null ? new ProjectAdapter(existingMod) : new ProjectAdapter(modProject);
                var installPath = _gameInstance.GetAddonInstallPath(modProject.CategorySection);

                // The second argument is ignored, because the weight resolved up front is used
                // instead of what the download reports.
                void ReportChildFileProgress(long receivedBytes, long _)
                {
                    ReportModpackProgress(receivedBytes, fileWeight);
                    progressCoordinator.Report(receivedBytes, fileWeight);
                }

                // A hash match skips the install but still completes the file's weight, so
                // progress reaches its share. It is counted in the summary as a local-source file,
                // under saved kilobytes.
                if (_installedProjectVerifier.IsProjectFileAlreadyInstalled(installPath.FullName, childAddonFile))
                {
                    Logger.Info($"Skipping already installed project: {childAddonFile.FileName} (verified by hash)");
                    AddModToSummaryEvent(modpackUpdateAnalytics, childAddonFile, true, localSourceFilePath);

                    budget.CompleteFile(fileWeight);
                    ReportModpackProgress(0, fileWeight);
                    progressCoordinator.Report(0, fileWeight);

                    continue;
                }

                // Skipped only when the user chose to keep worlds and this file would write to one
                // of them. This skip is not added to the analytics summary.
                if (ExistingWorldsWrittenBy(modProject, childAddonFile, installPath).Count > 0 && _replaceExistingWorlds == false)
                {
                    // An installed world belongs to this modpack and the user chose to keep their version
                    Logger.Info($"Keeping existing worlds; skipping {childAddonFile.FileName}");

                    budget.CompleteFile(fileWeight);
                    ReportModpackProgress(0, fileWeight);
                    progressCoordinator.Report(0, fileWeight);

                    continue;
                }

                var task = _gameInstance.CreateAddonInstallTask(
                    this,
                    projectAdapter,
                    childAddonFile,
                    installPath,
                    true,
                    _addonInstance?.ModID,
                    progressReportType: ProgressReportType.NumericOnly,
                    skipIfUpToDate: !file.Required.GetValueOrDefault(false),
                    updateSource: InstallSource.Default,
                    localFilePath: useModLocalSource ? new LocalFileSpecification(localSourceFilePath) : null,
                    locked: file.IsLocked);

                // The handler is removed in finally, so it cannot keep reporting against this
                // file's weight after the child finishes or fails.
                Token.DownloadProgressReported += ReportChildFileProgress;
                try
                {
                    await RunChildAsync(task);
                }
                finally
                {
                    Token.DownloadProgressReported -= ReportChildFileProgress;
                }

                // Completing the file after the child task moves the budget to the file's full
                // weight, even when fewer bytes were reported during the download.
                budget.CompleteFile(fileWeight);
                ReportModpackProgress(0, fileWeight);
                progressCoordinator.Report(0, fileWeight);

                AddModToSummaryEvent(modpackUpdateAnalytics, childAddonFile, useModLocalSource, localSourceFilePath);
            }

            Progress = 100;

            await _analyticsService.TrySendEventAsync("cf_app_modpack_install_summary", modpackUpdateAnalytics);
            if (unavailableList.Count > 0)
            {
                Logger.Warn("Some files are marked as unavailable", unavailableList);
            }
        }

        /// <summary>
        /// Resolves every manifest file before anything is installed, in manifest order. A null
        /// project is kept as a null entry and rejected later by the download loop.
        /// </summary>
        private async Task<List<ResolvedModpackFile>> ResolveModpackFilesAsync()
        {
            var resolved = new List<ResolvedModpackFile>(_manifest.Files.Count);
            foreach (var file in _manifest.Files)
            {
                CheckCancellation();

                var project = await _projectRepository.GetProjectByIdAsync(file.ProjectID, true, false /* don't default use search */);
                var childAddonFile = ResolvePrefetchedFile(project, file.FileID);
                // The individual service fetch is attempted only when the project exists but its
                // prefetched data lacks this file.
                if (childAddonFile is null && project != null)
                {
                    // Not in the prefetched project data - fetch it individually instead
                    Logger.Info("Fetching child file from service");
                    childAddonFile = _projectRepository.GetAddonFileById(file.ProjectID, file.FileID, true);
                }

                resolved.Add(new ResolvedModpackFile(file, project, childAddonFile, BudgetSizeOf(childAddonFile)));
            }

            return resolved;
        }

        /// <summary>
        /// Searches LatestFiles by ID first, then the project's Files lookup. It returns null when
        /// the project, both collections, or the ID are missing.
        /// </summary>
        private static ProjectFile ResolvePrefetchedFile(Project project, int fileId)
        {
            if (project?.LatestFiles?.FirstOrDefault(p => p.Id == fileId) is { } prefetched)
            {
                return prefetched;
            }

            if (project?.Files != null)
            {
                project.Files.TryGetValue(fileId, out var indexed);
                return indexed;
            }

            return null;
        }

        /// <summary>
        /// 1024 * 1024 = 1048576 bytes, the weight given to a file whose size is zero or unknown.
        /// </summary>
        private const long kFallbackFileSizeBytes = 1024 * 1024;

        /// <summary>
        /// A file's budget weight - its size, never zero or unknown (substituting a sensible fallback),
        /// so neither every file in a list missing its size (metadata-only manifests) nor a file that's
        /// actually empty tinies the aggregate budget and breaks use of the progress.
        /// </summary>
        private static long BudgetSizeOf(ProjectFile file)
        {
            // A null file or a FileLength of 0 gives 0 here, so 1048576 is returned; a 500-byte
            // file keeps its weight of 500.
            var size = file?.FileLength ?? 0;
            return size > 0 ? size : kFallbackFileSizeBytes;
        }

        private void AddModToSummaryEvent(ModpackUpdateSummaryEvent modpackUpdateAnalytics, ProjectFile childAddonFile, bool useModLocalSource, string localSourceFilePath)
        {
            // Every call counts one mod. The KB fields use integer division, so a 1536-byte file
            // adds 1 KB and a file under 1024 bytes adds 0.
            modpackUpdateAnalytics.TotalNumOfMods++;

            if (useModLocalSource)
            {
                modpackUpdateAnalytics.SavedKb += childAddonFile.FileLength / 1024;
            }
            else
            {
                modpackUpdateAnalytics.UpdatedMods++;
                modpackUpdateAnalytics.DownloadedKb += childAddonFile.FileLength / 1024;
            }
        }

        /// <summary>
        /// Example: a backup directory of /b and "x.jar" give /b/mods/x.jar. With no backup
        /// directory the result is null.
        /// </summary>
        private string GetFileBackupPath(string fileName)
        {
            if (_backupDirectory == null)
            {
                return null;
            }

            return Path.Combine(_backupDirectory.FullName, "mods", fileName);
        }

        /// <summary>
        /// A new DirectoryInfo is built on every access, so Exists is read fresh each time; the
        /// path is the "saves" folder under the instance's install directory.
        /// </summary>
        private DirectoryInfo SavesDirectory => new DirectoryInfo(Path.Combine(MinecraftGameInstance.InstallDirectory.FullName, "saves"));

        /// <summary>
        /// One child file of a modpack, resolved into everything needed to install it -
        /// <see cref="Weight"/> being the file's budget weight (its size, never zero or
        /// unknown) so the modpack's whole size budget can be counted up front rather
        /// than discovered file as file.
        /// </summary>
        private sealed class ResolvedModpackFile
        {
            /// <summary>
            /// Project and addonFile may be null here; the download loop is what rejects those
            /// entries.
            /// </summary>
            public ResolvedModpackFile(ManifestResource file, Project project, ProjectFile addonFile, long weight)
            {
                File = file;
                Project = project;
                AddonFile = addonFile;
                Weight = weight;
            }

            public ManifestResource File { get; }

            public Project Project { get; }

            public ProjectFile AddonFile { get; }

            public long Weight { get; }
        }

        /// <summary>
        /// Takes only the per-install arguments of the constructor, in the same order and with the
        /// same defaults. The five service parameters are absent, so whatever creates this delegate
        /// must supply them.
        /// </summary>
        public delegate MinecraftModpackInstallerProvider Factory(
            IInstallTask installTask,
            DirectoryInfo source,
            AddonInstance addonInstance,
            MinecraftGameInstance instance,
            DirectoryInfo backupDirectory,
            ModpackInstallOptions options = ModpackInstallOptions.None,
            bool allowModloaderlessInstalls = false,
            IReadOnlyList<string> excludedFiles = null,
            bool? replaceExistingWorlds = null);
    }
}
