/*
 * Keeps an in-memory cache of project metadata keyed by project id and refreshes it from the addon
 * service. Lookups read the inherited collection first; on a miss, or when forced, they go through
 * UpdateProject, which fetches with retries. Every fetched project is stamped with a cache date,
 * wrapped in a CachedProjectItem by ToBrowsableAddons and merged by ProcessRemoteItems, which
 * publishes a ProjectMetadataChangedEvent for each item. File lookups search a cached project's
 * LatestFiles and Files before asking the service, and they add server results back into the
 * owning project's Files. Ids the service could not return are remembered in _failedAddonIds until
 * DoPeriodicTasks clears the list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Common.Retry.Strategy;
using Dratavo.Domain;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Projects;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Utilities;
using Dratavo.Server.Communication;
using Dratavo.Server.Communication.Exceptions;
using Newtonsoft.Json;

namespace Dratavo.Radium.Addons
{
    /// <summary>
    /// Caches project metadata for installed addons, fetched from the addon service.
    /// </summary>
    public class ProjectRepository : BaseAddonServiceDatabase<int, CachedProjectItem, CachedProjectItem>, IProjectRepository
    {
        #region Membrs
        /// <summary>
        /// Passed as the first ExponentialStrategy argument only in FetchProjectWithRetries; the
        /// other retry calls in this class pass 3.
        /// </summary>
        private const int kNumberOfAttempts = 2;

        /// <summary>
        /// Static, so every instance shares it; UpdateProject sets an id's entry to false in its
        /// finally block, whether or not the fetch succeeded.
        /// </summary>
        private static readonly ConcurrentDictionary<int, bool> _addonUpdatesPending = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Unknown ids for which the service returned nothing; UpdateProject answers null for these
        /// without a service call until DoPeriodicTasks empties the list.
        /// </summary>
        private List<int> _failedAddonIds = new List<int>();
        /// <summary>
        /// Set only when GetRemoteItemsAsync asks the service for a non-empty id list; until then
        /// GetLastUpdatedAsync reports default(DateTime).
        /// </summary>
        private DateTime _LastFetchTime;

        private readonly ILogger _logger;
        private readonly IEventBusService _eventBusService;
        private readonly IAddonServiceClient _addonServiceClient;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly ISettingsRepository _settingsRepository;

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the base class's cache, with each entry keyed by its item's ModID.
        /// </summary>
        public ConcurrentDictionary<int, CachedProjectItem> Collection => _collection;

        #endregion

        #region Constructors

        /// <summary>
        ///     Creates a new ProjectRepository.
        /// </summary>
        public ProjectRepository( ILogger logger, IEventBusService eventBusService, IAddonServiceClient addonServiceClient, IGameInstanceRepository gameInstanceRepository, ISettingsRepository settingsRepository)
            : base()
        {
            _logger = logger;
            _eventBusService = eventBusService;
            _addonServiceClient = addonServiceClient;
            _gameInstanceRepository = gameInstanceRepository;
            _settingsRepository = settingsRepository;
        }

        public override string GetFriendlyName()
        {
            return "Projects";
        }

        #endregion

        #region Addon Management Methods

        /// <summary>
        /// Follows the same decision order as GetProjectById, but all the work runs synchronously
        /// and the result is wrapped in a completed task. Non-positive ids give null, forceUpdate
        /// skips the cache, and a cache miss fetches only when fetchFromService is true.
        /// </summary>
        public Task<Project> GetProjectByIdAsync(int ID, bool fetchFromService = true, bool forceUpdate = false)
        {
            if (ID <= 0)
            {
                return Task.FromResult<Project>(null);
            }

            if (forceUpdate)
            {
                return Task.FromResult(UpdateProject(ID));
            }

            CachedProjectItem projectResult;
            if (!Collection.TryGetValue(ID, out projectResult))
            {
                return Task.FromResult(fetchFromService ? UpdateProject(ID) : null);
            }

            return Task.FromResult(projectResult?.ParentAddon);
        }

        /// <summary>
        /// For example, a cached id 42 returns its ParentAddon without a service call, while an
        /// uncached id 42 with fetchFromService false returns null.
        /// </summary>
        public Project GetProjectById(int ID, bool fetchFromService = true, bool forceUpdate = false)
        {
            if (ID <= 0)
            {
                return null;
            }

            if (forceUpdate)
            {
                return UpdateProject(ID);
            }
            if (!Collection.TryGetValue(ID, out CachedProjectItem addonResult))
            {
                return fetchFromService
                    ? UpdateProject(ID)
                    : null;
            }

            return addonResult?.ParentAddon;
        }

        public override Task<DateTime?> GetLastUpdatedAsync()
        {
            return Task.FromResult<DateTime?>(_LastFetchTime);
        }

        /// <summary>
        /// Requests every project id reserved by any game instance in one call. With no ids it
        /// returns an empty array without contacting the service, while a null response throws so
        /// the caller sees that the refresh failed.
        /// </summary>
        protected override async Task<IEnumerable<CachedProjectItem>> GetRemoteItemsAsync()
        {
            var addons = new List<CachedProjectItem>();
            var addonIds = GetInstalledProjectIds();
            if (!addonIds.IsEmpty())
            {
                var ServerAddonList = await _addonServiceClient.GetProjectsAsync(addonIds.ToArray());
                if (ServerAddonList == null)
                {
                    throw new Exception("Failed to fetch installed addon database");
                }

                if (ServerAddonList.Any())
                {
                    CachedProjectItem[] addonList = ToBrowsableAddons(ServerAddonList);
                    addons.AddRange(addonList);
                }

                _LastFetchTime = DateTime.UtcNow;
            }

            return addons.ToArray();
        }

        protected override bool ProcessRemoteItems(IEnumerable<CachedProjectItem> items)
        {
            foreach (CachedProjectItem addon in items)
            {
                try
                {
                    if (null == addon)
                    {
                        continue;
                    }

                    if (Collection.TryGetValue(addon.ModID, out CachedProjectItem result))
                    {
                        // An incoming item without files keeps the cached file list, so a
                        // metadata-only response does not wipe files gathered earlier.
                        if ((addon.ParentAddon.Files == null) || (addon.ParentAddon.Files.Count == 0))
                        {
                            addon.ParentAddon.Files = result.ParentAddon.Files;
                        }

                        // The existing cache entry object is kept and updated through
                        // UpdateParentAddOn rather than replaced.
                        result.UpdateParentAddOn(addon.ParentAddon);
                    }
                    else
                    {
                        // AddOrUpdate with an update delegate that returns the new item also
                        // covers an entry added by another thread since the TryGetValue above.
                        Collection.AddOrUpdate(addon.ModID, addon, (i, browsableAddon) => addon);
                    }
                    
                    // Publish metadata change event so subscribers can update the project.
                    _eventBusService.Publish(new ProjectMetadataChangedEvent(addon.ParentAddon));
                }
                catch (Exception ex)
                {
                    // An exception stops the loop and returns false; items handled before it stay
                    // merged, and their events have already been published.
                    _logger.Error(ex);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clearing the list lets ids that failed earlier be fetched again on their next lookup.
        /// </summary>
        public void DoPeriodicTasks()
        {
            _failedAddonIds.Clear();
        }

        /// <summary>
        /// The cached copy is returned only when searchInCache is true. The cache lookup is not
        /// cache-only, so it can still fetch the project itself from the service. Any exception
        /// that escapes the retry is logged and null is returned.
        /// </summary>
        public ProjectFile GetAddonFileById(int addonID, int fileID, bool searchInCache = true)
        {
            // First query the mod (project) metadata for the file
            ProjectFile result = GetProjectFileFromCachedMod(addonID, fileID);
            if ((result != null) && searchInCache)
            {
                return result;
            }

            try
            {
                return Retry.Do(
                    () => _addonServiceClient.GetProjectFile(addonID, fileID),
                    new ExponentialStrategy(3, 5, 10),
                    "InstalledAddonDatabase -> GetAddonFileById",
                    ex => ex is OfflineNetworkException);
            }
            catch (Exception e)
            {
                _logger.Error(e, "GetAddOnFileById Exception!");
            }

            return null;
        }

        public async Task UpdateProjectsAndFilesAsync(IEnumerable<ModFilePair> modFilePairs)
        {
            // A null sequence counts as empty, and pairs with a non-positive ModId are dropped
            // before anything else.
            ModFilePair[] pairs = (modFilePairs ?? Enumerable.Empty<ModFilePair>()).Where(pair => pair.ModId > 0).ToArray();
            if (pairs.Length == 0)
            {
                return;
            }

            try
            {
                // Projects are refreshed first, without forcing, so the file lookups below can
                // find files already listed in their metadata.
                await UpdateProjectsAsync(pairs.Select(pair => pair.ModId), false);

                ModFilePair[] filePairs = pairs.Where(pair => pair.FileId > 0).ToArray();
                if (filePairs.Length != 0)
                {
                    // Called only to fill the cache; the returned files are discarded, and
                    // failures are only logged as warnings.
                    await GetProjectFilesAsync(filePairs);
                }
            }
            catch (Exception e)
            {
                _logger.Warn(e, "UpdateProjectsAndFilesAsync: failed to warm metadata");
            }
        }

        /// <summary>
        /// Each pair is looked up in the cache only; misses are gathered by file id alone and
        /// fetched in one batched request. The result lists cached files first, then server files,
        /// and ids the server does not return are simply absent. For example, pairs (10,100) and
        /// (10,101) with file 100 cached give one request for [101] and a result of [100, 101].
        /// </summary>
        public async Task<IEnumerable<ProjectFile>> GetProjectFilesAsync(IEnumerable<ModFilePair> modFilePairs)
        {
            if (modFilePairs == null)
            {
                throw new ArgumentNullException(nameof(modFilePairs));
            }

            if (!modFilePairs.Any())
            {
                return Enumerable.Empty<ProjectFile>();
            }

            var fileIDsToQuery = new List<int>();
            var modFiles = new List<ProjectFile>();
            foreach (ModFilePair modFilePair in modFilePairs)
            {
                // Query mod (project) metadata for the file
                ProjectFile result = GetProjectFileFromCachedMod(modFilePair.ModId, modFilePair.FileId, true);
                if (result != null)
                {
                    modFiles.Add(result);
                }
                else
                {
                    fileIDsToQuery.Add(modFilePair.FileId);
                }
            }

            if (fileIDsToQuery.Any())
            {
                IEnumerable<ProjectFile> serverModFiles = await GetProjectFilesFromServerAsync(fileIDsToQuery);
                if (null != serverModFiles)
                {
                    foreach (ProjectFile serverModFile in serverModFiles)
                    {
                        // Each server file is added to its project's Files, which may first fetch
                        // that project from the service.
                        await AddToProjectCacheAsync(serverModFile);
                    }

                    modFiles.AddRange(serverModFiles);
                }
            }

            return modFiles;
        }

        /// <summary>
        /// Skips the request when the mods cache is enabled and the project's files are still
        /// fresh; otherwise it replaces Files with the service's list and stamps FilesCacheDate.
        /// </summary>
        public async Task UpdateProjectFilesAsync(Project project)
        {
            if (null == project)
            {
                return;
            }

            if (_settingsRepository.CacheSettings.EnableModsCache && !project.IsFilesCacheExpired)
            {
                return;
            }

            try
            {
                await Retry.DoAsync<ProjectFile>(
                    async () =>
                    {
                        IEnumerable<ProjectFile> latestFileList = await _addonServiceClient.GetProjectFilesAsync(project.Id);
                        if (latestFileList == null)
                        {
                            _logger.Warn($"Mod {project.Id} files not found");
                            return null;
                        }

                        // ToDictionary throws on a duplicate file id, in which case Files and
                        // FilesCacheDate keep their old values.
                        project.Files = latestFileList.ToDictionary(p => p.Id);
                        project.FilesCacheDate = DateTime.UtcNow;

                        return null;
                    },
                    new ExponentialStrategy(3, 5, 10),
                    "InstalledAddonDatabase -> UpdateAddonFiles",
                    ex => ex is OfflineNetworkException);
            }
            catch (Exception e)
            {
                _logger.Error(e, "GetAddonFiles Exception!");
            }
        }

        public async Task UpdateProjectsAsync(IEnumerable<int> modIds, bool forceUpdate)
        {
            if ((modIds == null) || !modIds.Any())
            {
                return;
            }
            // Zero ids are removed here; negative ids still pass through.
            modIds = RemoveProjectIdZero(modIds);
            IEnumerable<int> ids = null;
            if (forceUpdate)
            {
                // A forced update requests every id as given, without removing duplicates or
                // checking the cache.
                ids = modIds;
            }
            else
            {
                IEnumerable<int> addons = modIds.Distinct().Where(
                    p =>
                    {
                        if (p == 0)
                        {
                            return false;
                        }

                        if (!IsKnownProject(p))
                        {
                            return true;
                        }

                        // A known id is refetched only when the mods cache is disabled or its
                        // cached entry has expired; an entry with no project gives null here and
                        // is skipped.
                        bool? isExpired = GetProjectById(p, false)?.IsCacheExpired;
                        if (!isExpired.HasValue)
                        {
                            return false;
                        }

                        return !_settingsRepository.CacheSettings.EnableModsCache || isExpired.Value;
                    });
                // Materialized so the filter runs once, instead of running again for the Any
                // check, the request and the log message.
                ids = addons.ToList();
            }

            if (!ids.Any())
            {
                return;
            }
            CachedProjectItem[] addonList = null;
            try
            {
                // All selected ids go out in one request; a null response is only logged, and the
                // result of ProcessRemoteItems is not checked.
                await Retry.DoAsync(
                    async () =>
                    {
                        IEnumerable<Project> addonResult = await _addonServiceClient.GetProjectsAsync(ids);
                        if (addonResult == null)
                        {
                            _logger.Warn("Mods not found " + string.Join(", ", ids) + " on server");
                        }
                        else
                        {
                            addonList = ToBrowsableAddons(addonResult);
                            ProcessRemoteItems(addonList);
                        }
                    },
                    new ExponentialStrategy(3, 5, 10),
                    "InstalledAddonDatabase -> GetAddons",
                    ex => ex is OfflineNetworkException);
            }
            catch (Exception e)
            {
                _logger.Error(e, "UpdateCache Exception!");
            }
        }

        protected override Task<DateTime?> GetServiceTimestampAsync()
        {
            // No service call is made; the timestamp is always DateTime.MaxValue.
            return Task.FromResult<DateTime?>(DateTime.MaxValue);
        }

        private async Task<IEnumerable<ProjectFile>> GetProjectFilesFromServerAsync(IEnumerable<int> modFileIds)
        {
            return await Retry.DoAsync(
                async () =>
                {
                    IEnumerable<ProjectFile> serverModFileResult = await _addonServiceClient.GetProjectFilesAsync(modFileIds);
                    if (serverModFileResult == null)
                    {
                        // A null service response becomes an empty sequence.
                        return Enumerable.Empty<ProjectFile>();
                    }

                    return serverModFileResult;
                },
                new ExponentialStrategy(3, 5, 10),
                "InstalledAddonDatabase -> GetModFilesFromServer",
                ex => ex is OfflineNetworkException);
        }

        /// <summary>
        /// Merges the reserved ids of all game instances without duplicates, keeping the order in
        /// which they are first seen. Except also drops repeats within one instance, so instances
        /// [1,2,2] and [2,3] give [1,2,3].
        /// </summary>
        private List<int> GetInstalledProjectIds()
        {
            var installedModIDs = new List<int>();

            IGameInstance[] gameInstances = _gameInstanceRepository.GetAll().ToArray();

            foreach (IGameInstance gameInstance in gameInstances)
            {
                IEnumerable<int> gameInstanceAddonIDs = gameInstance.ReservedAddonIds;
                installedModIDs.AddRange(gameInstanceAddonIDs.Except(installedModIDs));
            }

            return installedModIDs;
        }

        /// <summary>
        /// Only a null fetch for an id that is not cached adds the id to _failedAddonIds; an
        /// exception is logged and returns null without recording the id. On success, the final
        /// GetProjectById reads the entry just merged into the cache.
        /// </summary>
        private Project UpdateProject(int addonID)
        {
            try
            {
                if (_failedAddonIds.Contains(addonID))
                {
                    return null;
                }

                var addOnResult = FetchProjectWithRetries(addonID);
                if (addOnResult != null)
                {
                    CachedProjectItem[] addonList = ToBrowsableAddons(new List<Project> { addOnResult });
                    ProcessRemoteItems(addonList);
                }
                else if (IsKnownProject(addonID))
                {
                    // When the fetch returns nothing for a known id, its cached entry is kept and
                    // returned below.
                    GetProjectById(addonID, true, false);
                }
                else
                {
                    _failedAddonIds.Add(addonID);
                    return null;
                }

                return GetProjectById(addonID, true, false);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to get addon from service!");
            }
            finally
            {
                _addonUpdatesPending[addonID] = false;
            }

            return null;
        }

        private bool IsKnownProject(int addonID)
        {
            return Collection.ContainsKey(addonID);
        }

        private async Task AddToProjectCacheAsync(ProjectFile modFile)
        {
            // May call the service when the owning project is not cached; if the project still
            // cannot be found, the file is dropped.
            Project mod = await GetProjectByIdAsync(modFile.ProjectId, true, false);
            if (mod == null)
            {
                return;
            }

            if (mod.Files == null)
            {
                mod.Files = new Dictionary<int, ProjectFile>();
            }

            // An existing entry with the same file id is kept, not replaced.
            if (!mod.Files.ContainsKey(modFile.Id))
            {
                mod.Files.Add(modFile.Id, modFile);
            }
        }

        /// <summary>
        /// With cacheOnly true no service call is made; LatestFiles is searched before the Files
        /// dictionary.
        /// </summary>
        private ProjectFile GetProjectFileFromCachedMod(int modId, int fileId, bool cacheOnly = false)
        {
            Project mod = GetProjectById(modId, !cacheOnly);
            if (mod == null)
            {
                return null;
            }
            
            ProjectFile result = mod.LatestFiles?.FirstOrDefault(p => p.Id == fileId);
            if (result != null)
            {
                return result;
            }
            if (mod.Files?.TryGetValue(fileId, out result) ?? false)
            {
                return result;
            }

            return null;
        }

        private IEnumerable<int> RemoveProjectIdZero(IEnumerable<int> addonIDs)
        {
            return addonIDs.Where(id => id != 0);
        }

        private Project FetchProjectWithRetries(int addonID)
        {
            return Retry.Do(
                () => _addonServiceClient.GetProject(addonID) ?? throw new Exception($"Failed to get mod {addonID}."),
                new ExponentialStrategy(kNumberOfAttempts, 5, 10),
                "InstalledAddonDatabase -> FetchAddonWithRetries",
                ex => ex is OfflineNetworkException);
        }

        #endregion

        #region Static Functions

        /// <summary>
        /// Sets CacheDate to the current UTC time on the given Project objects themselves; ToArray
        /// runs this right away, once per project.
        /// </summary>
        private static CachedProjectItem[] ToBrowsableAddons(IEnumerable<Project> result)
        {
            CachedProjectItem[] addonList = result.Select(
                a =>
                {
                    a.CacheDate = DateTime.UtcNow;
                    return new CachedProjectItem(a);
                }).ToArray();

            return addonList;
        }

        #endregion
    }
}
