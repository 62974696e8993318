/*
 * Keeps the local database of Minecraft instances in step with the folders under the configured
 * instance root. RefreshAsync runs through an exclusive scheduler guarded by a refreshing flag and
 * calls ResolveGameInstancesAsync. That method imports each top-level folder not yet known by
 * install path, then refreshes modpack project data, drops entries whose folders are gone and
 * removes entries that share an install path. ImportInstanceAsync reads minecraftinstance.json, or
 * hands folders with a legacy instance.json to MigrateLegacyInstanceAsync, and duplicates an
 * instance under a new Guid when that Guid is already registered at another path. Deletion is
 * queued as an install task rather than run inline.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Common.Threading;
using Dratavo.Domain;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Minecraft.Profile;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Extensions;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Utilities;
using Dratavo.Server.Communication;
using Dratavo.Server.Communication.Networking;
using Newtonsoft.Json;

namespace Dratavo.Games.Minecraft
{
    public class MinecraftInstanceService : IMinecraftInstanceService
    {
        private readonly InstallTaskManager _gameInstanceInstallTaskManager;
        private readonly ILogger _logger;

        private readonly IGameInstanceRepository _gameInstanceRepository;

        private readonly IProjectRepository _projectRepository;

        private readonly IModelMapper _modelMapper;

        private readonly IAddonServiceClient _addonServiceClient;

        private readonly IGameInstanceScanService _gameInstanceScanService;

        private readonly IGameInstanceService _gameInstanceService;

        private readonly INetworkManager _networkManager;

        private readonly ICustomProfileNameValidator _customProfileNameValidator;

        private readonly IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;

        /// <summary>
        /// Refresh work is funnelled through this scheduler, and _isRefreshing adds a second guard
        /// inside the scheduled delegate.
        /// </summary>
        private ExclusiveTaskScheduler _exclusiveTaskScheduler = new ExclusiveTaskScheduler();

        /// <summary>
        /// Set inside the scheduled refresh and cleared only in the finally block of
        /// ResolveGameInstancesAsync, so a refresh that reaches the check while it is set logs a
        /// warning and does no work.
        /// </summary>
        private volatile bool _isRefreshing = false;

        public MinecraftInstanceService(
            ILogger logger,
            IGameInstanceRepository gameInstanceRepository,
            IInstallTaskManagerProvider installTaskManagerProvider,
            IProjectRepository projectRepository,
            IModelMapper modelMapper,
            IAddonServiceClient addonServiceClient,
            IGameInstanceScanService gameInstanceScanService,
            IGameInstanceService gameInstanceService,
            INetworkManager networkManager,
            ICustomProfileNameValidator customProfileNameValidator,
            IMinecraftInstallTaskFactory minecraftInstallTaskFactory
        )
        {
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _projectRepository = projectRepository;
            _modelMapper = modelMapper;
            _addonServiceClient = addonServiceClient;
            _gameInstanceScanService = gameInstanceScanService;
            _gameInstanceService = gameInstanceService;
            _networkManager = networkManager;
            _minecraftInstallTaskFactory = minecraftInstallTaskFactory;
            _customProfileNameValidator = customProfileNameValidator;

            // Delete enqueues its tasks on this manager, so deletions go through the Minecraft
            // install queue.
            _gameInstanceInstallTaskManager = installTaskManagerProvider.MinecraftInstallTaskManager;
        }

        /// <summary>
        /// Because this is async void, callers cannot await completion or observe failures; use
        /// RefreshAsync when either matters.
        /// </summary>
        public async void Refresh()
        {
            await RefreshAsync();
        }

        public async Task RefreshAsync()
        {
            await _exclusiveTaskScheduler.Run(async () =>
            {
                if (_isRefreshing)
                {
                    _logger.Warn("Instance manager is already refreshing, skipped!");
                    return;
                }

                // Offline mode only produces a warning; the refresh still runs against whatever
                // data is cached.
                if (_networkManager.IsOffline)
                {
                    _logger.Warn("In offline mode, GameInstances may be out of date.");
                }

                _logger.Info("Refreshing Minecraft instances list");
                _isRefreshing = true;
                await TaskEx.TryRun(ResolveGameInstancesAsync);
            });
        }

        /// Removes any Minecraft instances whose install path resolves outside of the currently configured instance root.
        public void ReconcileCurrentInstanceRoot()
        {
            // Any failure is logged and ends the pass, so some outside instances may already be
            // removed and others left.
            try
            {
                string instanceRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot);
                // A blank setting returns early, so an unset root never causes every instance to
                // be treated as outside it.
                if (string.IsNullOrWhiteSpace(instanceRoot))
                {
                    return;
                }

                string normalizedInstanceRoot = FileUtility.GetNormalizedPath(instanceRoot, false);
                // Despite the variable name, the filter keeps the instances that are NOT under the
                // normalized root; those are the ones removed below.
                MinecraftGameInstance[] instancesUnderInstanceRoot = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>()
                    .Where(instance => !IsUnderInstanceRoot(instance, normalizedInstanceRoot))
                    .ToArray();
                foreach (MinecraftGameInstance instance in instancesUnderInstanceRoot)
                {
                    _logger.Warn("Removing Minecraft instance outside current InstanceRoot: " + instance.Name + " (" + instance.InstallPath + ")");
                    // Only database removal is requested here; this method itself never touches
                    // the instance folder.
                    instance.RemoveFromDatabase();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to reconcile Minecraft instances with current InstanceRoot");
            }
        }

        public async Task ImportInstanceAsync(DirectoryInfo directory)
        {
            // These two flags decide the catch block's cleanup: an entry is deleted only if this
            // call added it and no entry existed at the path beforehand.
            var added = false;
            var hadPriorEntryAtPath = false;

            try
            {
                var isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
                // Captured before anything is written, so the catch can tell an entry created by
                // this call from one that was already there.
                hadPriorEntryAtPath = _gameInstanceRepository.GetGameInstanceByInstallPath(directory.FullName) != null;

                var instanceJsonFile = Path.Combine(directory.FullName, "instance.json");
                // The long-path patch is applied only on Windows; other platforms use the plain
                // combined path.
                instanceJsonFile = isWindows ? instanceJsonFile.PatchForLongPathSupport() : instanceJsonFile;
                // A legacy instance.json wins: when both files exist, minecraftinstance.json is
                // never read, and the migration's result decides the outcome.
                if (File.Exists(instanceJsonFile))
                {
                    await MigrateLegacyInstanceAsync(directory);
                    return;
                }

                var minecraftInstanceJsonFile = Path.Combine(directory.FullName, "minecraftinstance.json");
                minecraftInstanceJsonFile = isWindows ? minecraftInstanceJsonFile.PatchForLongPathSupport() : minecraftInstanceJsonFile;
                var file = new FileInfo(minecraftInstanceJsonFile);
                if (!file.Exists)
                {
                    _logger.Warn("No instance settings file (minecraftinstance.json or legacy) found at " + directory.FullName + "; cannot import, skipping.");
                    return;
                }

                _logger.Info($"Attempting to import existing instance at {file.FullName}");

                // Reading and deserializing are retried with a one-second delay, so a settings
                // file that is briefly unreadable does not fail the import at once.
                var minecraftGameInstanceLocalDatabaseModel = Retry.Do(() => { return JsonConvert.DeserializeObject<MinecraftGameInstanceLocalDatabaseModel>(FileEx.ReadAllText(file.FullName)); }, TimeSpan.FromSeconds(1), "MinecraftInstanceManager.ImportInstance -> FileEx.ReadAllText + Deserialize");

                var instance = _modelMapper.Map<MinecraftGameInstance>(minecraftGameInstanceLocalDatabaseModel);
                // A model the mapper cannot turn into an instance is skipped without logging or
                // any database change.
                if (instance == null)
                {
                    return;
                }

                instance.InitAfterLoadFromDisk();
                IGameInstance priorInstance;
                // A matching Guid means this folder is either the same instance already registered
                // or a copy of one, for example a folder copied elsewhere on disk.
                if (_gameInstanceRepository.TryGet(instance.Guid, out priorInstance))
                {
                    // If the guid is the same and the intallpath is the same we need not do anything.
                    // If the guid reamins the same BUT the new install path is different then we should duplicate the instance.
                    if (FileUtility.GetNormalizedPath(priorInstance.InstallPath, true) == FileUtility.GetNormalizedPath(directory.FullName, true))
                    {
                        _logger.Info("Instance with the same ID already exists in " + directory.FullName + ". Skipping import");
                        return;
                    }
                    _logger.Info("Prior instance found... duplicating");

                    // regenerate our guid
                    instance.Guid = Guid.NewGuid();
                    // The modpack record is rebuilt from the same project ID and installed file,
                    // now bound to the duplicated instance.
                    instance.InstalledModpack = instance.InstalledModpack != null ? new AddonInstance(instance.InstalledModpack.ParentAddonID, instance.InstalledModpack.InstalledFile, instance) : null;
                    instance.TrySetInstallPath(directory.FullName);
                    instance.InitializeSections();

                    // give the instance a unique name
                    var instanceNames = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>().Select(modpack => modpack.Name);
                    // The new name is chosen against the names of all current Minecraft instances,
                    // so the copy does not collide with its source.
                    instance.Name = global::Dratavo.Common.IO.Utility.GetAvailableName(instanceNames, instance.Name);

                    // update install date
                    instance.InstallDate = DateTime.UtcNow;

                    // if we are releasing the instance that we are going to import, get rid of it
                    // this is to stop the localdb from being duplicated
                    if (priorInstance.InstallPath == FileUtility.GetNormalizedPath(directory.FullName, true))
                    {
                        priorInstance.RemoveFromDatabase();
                    }
                }

                // Reached by both fresh and duplicated imports, so the path is set again even if
                // the duplicate branch already set it.
                instance.TrySetInstallPath(directory.FullName);
                // Project data is fetched before saving. If InstalledModIDs is null, the
                // null-conditional yields null and the modpack ID is not passed either.
                await _projectRepository.UpdateProjectsAsync(instance.InstalledModIDs?.Concat(new[] { instance.ModpackProjectID }), false);
                // The order is disk first, then database; added flips only after AddToDatabase, so
                // a failure before that leaves nothing for the catch to remove.
                instance.SaveToDisk();
                instance.AddToDatabase();
                added = true;

                // Failures from here on happen after the entry exists, which is the case the catch
                // block cleans up.
                _gameInstanceService.InitializeInstance(instance);

                // The scan is started without awaiting it, so its failures never reach this
                // method's catch.
                _gameInstanceScanService.RunFullScanAsync(instance.Guid, new GameInstanceScanOptions());

                _logger.Info("Minecraft Instance successfully imported");
            }
            catch (Exception e)
            {
                // Example: a new folder with no prior entry fails in InitializeInstance after
                // being added; added is true and hadPriorEntryAtPath false, so the entry at that
                // path is removed.
                if (!added || hadPriorEntryAtPath)
                {
                    _logger.Error(e, $"Failed to import instance at {directory.FullName}; leaving any existing entry intact");
                    return;
                }

                _logger.Error(e, "Cannot import existing instance, deleting entry");

                // The entry is looked up by path, not by the local instance, because the Guid may
                // have been regenerated above.
                var deletedInstance = _gameInstanceRepository.GetGameInstanceByInstallPath(directory.FullName);
                if (deletedInstance != null)
                {
                    deletedInstance.RemoveFromDatabase();
                }
            }
        }

        public async Task<(int modloaderApiProjectId, int modloaderApiFileId)?> ResolveModloaderApiModAsync(string instanceId, IReadOnlyCollection<int> existingProjectIds)
        {
            // An unknown ID or an instance without a base mod loader yields null, meaning no API
            // mod is needed.
            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(instanceId);
            if (instance?.BaseModLoader == null)
            {
                return null;
            }

            var modloaderType = MinecraftModloaderHelpers.GetModloaderTypeFromName(instance.BaseModLoader.Name);
            // If either the Fabric API or the Quilt API project is already among the existing
            // projects, nothing is added, whatever the instance's loader is.
            if (existingProjectIds != null &&
                (existingProjectIds.Contains(AddonConstants.kFabricApiModpackId) ||
                 existingProjectIds.Contains(AddonConstants.kQuiltApiModpackId)))
            {
                return null;
            }

            // Loader types with no API project mapped in the helper return null here.
            if (!MinecraftModloaderHelpers.TryGetModloaderApiProjectId(modloaderType, out var modId))
            {
                return null;
            }

            // false is passed only for Quilt; every other loader type passes true.
            var allowStable = modloaderType != ModLoaderType.Quilt;
            var selectedFile = await MinecraftInstallTaskHelper.GetLatestModFileAsync(instance, modId, modloaderType, allowStable);
            if (selectedFile == null)
            {
                _logger.Warn($"Unable to find modloader {modloaderType} suitable file. Project: {modId}, Game Version {instance.GameVersion}, Release Type {instance.PreferenceReleaseType}");
                return null;
            }

            // The tuple pairs the API project ID with the chosen file's ID for the caller to
            // install.
            return (modId, selectedFile.Id);
        }

        public bool Delete(MinecraftGameInstance instance, bool deleteBackups = true, string operationId = null)
        {
            try
            {
                // True means the delete task was queued, not that the files are gone; the work
                // happens later on the install task manager.
                var installTask = _minecraftInstallTaskFactory.CreateDeleteProfileInstallTask(instance, deleteBackups, operationId);
                _gameInstanceInstallTaskManager.Enqueue(installTask);
                return true;
            }
            catch(AccessViolationException ex)
            {
                _logger.Error(ex, "Access violation when deleting instance");
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Instance deletion failed");
                return false;
            }
        }

        private async Task ResolveGameInstancesAsync()
        {
            try
            {
                // The setting is read on each refresh; a null value makes the DirectoryInfo
                // constructor throw, which the general catch below logs.
                var startupDirectory = new DirectoryInfo(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot));
                if (!startupDirectory.Exists)
                {
                    return;
                }

                // Only immediate children are considered; each child folder is one candidate
                // instance.
                var directories = startupDirectory.EnumerateDirectories("*", SearchOption.TopDirectoryOnly);

                _logger.Info("Resolving Minecraft instances list from " + startupDirectory.FullName);


                foreach (var directoryInfo in directories)
                {
                    // A folder already known by install path is never re-imported; its settings
                    // file is only rewritten if missing.
                    var gameInstance = _gameInstanceRepository.GetGameInstanceByInstallPath(directoryInfo.FullName);
                    if (gameInstance != null)
                    {
                        if (gameInstance is MinecraftGameInstance minecraftGameInstance)
                        {
                            EnsureMinecraftInstanceJson(minecraftGameInstance);
                        }
                        _logger.Info("Skipping existing minecraft game instance at " + directoryInfo.FullName);
                        continue;
                    }

                    // This per-folder try lets one bad folder be logged without stopping the loop
                    // over the rest.
                    try
                    {
                        _logger.Info("Minecraft game instance at " + directoryInfo.FullName + " was not found in database. Will attempt to import it.");
                        await ImportInstanceAsync(directoryInfo);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Failed to load minecraft instance from disk at: " + directoryInfo.FullName);
                    }
                }

                // Cleanup runs only after every folder has been visited: modpack projects first,
                // then entries with missing folders, then duplicate paths.
                await ResolveGameInstanceAddonsAsync();
                CleanMissingGameInstances();
                RemoveDuplicateGameInstances();
            }
            catch (DirectoryNotFoundException)
            {
                // Covers the root or a child folder disappearing during enumeration.
                return; //No directory means nothing to import so we don't have to do anything else here
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error refreshing instance list");
            }
            finally
            {
                // Runs on every exit, including the early return for a missing root, so later
                // refreshes are not blocked.
                _isRefreshing = false;
            }
        }

        /// <summary>
        /// An existing settings file is left untouched; the in-memory instance is written out only
        /// when the file is missing.
        /// </summary>
        private static void EnsureMinecraftInstanceJson(MinecraftGameInstance minecraftGameInstance)
        {
            var instanceFile = new FileInfo(minecraftGameInstance.InstanceSettingsFile);
            if (instanceFile.Exists)
            {
                return;
            }

            minecraftGameInstance.SaveToDisk();
        }

        private Task ResolveGameInstanceAddonsAsync()
        {
            // One modpack project ID per instance is collected; repeats are not removed before the
            // update call.
            var gameInstances = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>().Select(i => i.ModpackProjectID).ToList();
            return _projectRepository.UpdateProjectsAsync(gameInstances, false);
        }

        private Task ResolveChildAddonsAsync()
        {
            var projectIds = GetInstalledAddonIds();
            return _projectRepository.UpdateProjectsAsync(projectIds, false);
        }

        /// <summary>
        /// Union of ReservedAddonIds across all instances without repeats; for example, instances
        /// with {1,2} and {2,3} give [1,2,3], since Except also drops repeats within one instance.
        /// </summary>
        private List<int> GetInstalledAddonIds()
        {
            var projectIds = new List<int>();
            foreach (var instance in _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>())
            {
                var instanceAddonIds = instance.ReservedAddonIds;
                projectIds.AddRange(instanceAddonIds.Except(projectIds));
            }

            return projectIds;
        }

        private void CleanMissingGameInstances()
        {
            // An instance counts as missing when its install directory does not exist at the
            // moment this query is enumerated.
            var missingInstances = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>().Where(instance => !instance.InstallDirectory.Exists);
            foreach (var instance in missingInstances)
            {
                _logger.Warn("Removing GameInstance with missing folder: " + instance.Name);
                instance.RemoveFromDatabase();
            }
        }

        private void RemoveDuplicateGameInstances()
        {
            // Groups by exact InstallPath string and keeps the first entry of each group in
            // repository order; paths differing only in case or separators fall into separate
            // groups.
            var gameInstances = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>().GroupBy(i => i.InstallPath).Select(i => i.First());

            // Everything except those first entries is removed; for example, three entries sharing
            // one path leave only the first.
            var duplicateInstances = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>().Except(gameInstances);
            foreach (var instance in duplicateInstances)
            {
                instance.RemoveFromDatabase();
            }
        }

        /// <summary>
        /// Both paths are normalized the same way before the sub-path test, so the two sides are
        /// compared in one form.
        /// </summary>
        private static bool IsUnderInstanceRoot(MinecraftGameInstance instance, string normalizedInstanceRoot)
        {
            var normalizedInstancePath = FileUtility.GetNormalizedPath(instance.InstallPath, false);
            return normalizedInstancePath.IsSubPathOf(normalizedInstanceRoot, true);
        }

        private async Task MigrateLegacyInstanceAsync(DirectoryInfo directory)
        {
            // The file is checked again here; without it the method returns with nothing logged.
            var instanceFile = new FileInfo(Path.Combine(directory.FullName, "instance.json"));
            if (!instanceFile.Exists)
            {
                return;
            }

            _logger.Info("Attempting to migrate legacy Minecraft instance at " + instanceFile.FullName);

            try
            {
                // Properties are read dynamically, so a missing projectID, fileID, name,
                // minecraftVersion or isUnlocked throws and the outer catch abandons the whole
                // migration.
                dynamic oldInstanceProps = JsonConvert.DeserializeObject<ExpandoObject>(File.ReadAllText(instanceFile.FullName));
                var projectId = Convert.ToInt32(oldInstanceProps.projectID);
                var fileId = Convert.ToInt32(oldInstanceProps.fileID);

                ProjectFile modpackFile = null;
                // Only when both IDs are positive is the modpack looked up; zero IDs produce a
                // custom instance with no modpack file, and an unknown file aborts the migration.
                if (projectId > 0 && fileId > 0)
                {
                    await _projectRepository.UpdateProjectsAsync(new List<int> { projectId }, false);
                    modpackFile = _projectRepository.GetAddonFileById(projectId, fileId);
                    if (modpackFile == null) //Sanity check to see if we actually have the file for this modpack
                    {
                        throw new Exception("Unable to find file for installed modpack projectID '" + projectId + "', fileID '" + fileId + "'.");
                    }
                }

                var instance = new MinecraftGameInstance((string)oldInstanceProps.name, directory.FullName, (string)oldInstanceProps.minecraftVersion, projectId, modpackFile, null);

                instance.SetIsUnlocked((bool)oldInstanceProps.isUnlocked);

                if (instance.ModpackProjectID > 0)
                {
                    try
                    {
                        // For modpack instances the old embedded manifest is written out as
                        // manifest.json; a failed version copy is only a warning and the file is
                        // still written.
                        dynamic manifest = oldInstanceProps.manifest;
                        try
                        {
                            if (instance.Manifest == null)
                            {
                                instance.Manifest = new MinecraftModpackManifest();
                            }

                            instance.Manifest.Version = (string)manifest.version;
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn(ex, "Failed to migrate game version from manifest");
                        }

                        var manifestJsonFile = new FileInfo(Path.Combine(directory.FullName, "manifest.json"));
                        File.WriteAllText(manifestJsonFile.FullName, JsonConvert.SerializeObject(manifest, Formatting.Indented));
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Failed to copy manifest from instance.json to disk. We will continue with the import process...");
                    }
                }

                try
                {
                    // A missing or unreadable fileDate falls back to DateTime.MinValue rather than
                    // failing the migration.
                    instance.ChangeFileDate((DateTime)oldInstanceProps.fileDate);
                }
                catch
                {
                    instance.ChangeFileDate(DateTime.MinValue);
                }

                // The custom author is carried over only for instances with no modpack, defaulting
                // to an empty string.
                if (instance.ModpackProjectID == 0)
                {
                    try
                    {
                        instance.CustomAuthor = (string)oldInstanceProps.customAuthor;
                    }
                    catch
                    {
                        instance.CustomAuthor = "";
                    }
                }

                try
                {
                    // Both dates share one try, so if installDate fails, lastPlayed is not
                    // migrated either.
                    instance.InstallDate = (DateTime)oldInstanceProps.installDate;
                    instance.ChangeLastPlayed((DateTime)oldInstanceProps.lastPlayed);
                }
                catch
                {
                    // ignored
                }

                try
                {
                    // The loader is looked up by name; an unsuccessful response clears it, and a
                    // thrown error aborts the migration only for modpack instances.
                    var modLoader = oldInstanceProps.baseModLoader;
                    if (modLoader != null)
                    {
                        var modLoaderResponse = await _addonServiceClient.GetModloaderAsync(modLoader.Name);
                        instance.ChangeModLoader(modLoaderResponse.Success ? modLoaderResponse.Response : null);
                    }
                }
                catch
                {
                    if (instance.ModpackProjectID > 0)
                        throw;
                }

                try
                {
                    _logger.Info("Renaming old instance metadata file to backup");
                    if (instanceFile.Directory != null)
                    {
                        // Renaming to legacy.bak stops later imports from routing this folder back
                        // into migration.
                        instanceFile.MoveTo(Path.Combine(instanceFile.Directory.FullName, "legacy.bak"));
                    }
                }
                catch
                {
                    _logger.Error("Failed to rename legacy instance.json");
                }

                // Same order as a normal import: save to disk, add to database, then initialize;
                // no full scan is started here.
                instance.SaveToDisk();
                instance.AddToDatabase();

                _gameInstanceService.InitializeInstance(instance);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to migrate Minecraft instance at " + instanceFile.FullName);
            }
        }
    }
}
