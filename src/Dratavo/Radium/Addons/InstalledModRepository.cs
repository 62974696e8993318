/*
 * Keeps an in-memory cache of installed mods keyed by mod ID, filled from the addon service for
 * the IDs reserved by every game instance. GetRemoteItemsAsync and ProcessRemoteItems override
 * hooks of the base database: the first fetches the reserved mods, and the second merges them into
 * Collection. Single lookups go from GetAddonById to UpdateAddon to FetchAddonWithRetries. IDs
 * that the service could not return and that are not already cached are remembered in
 * _failedAddonIds until DoPeriodicTasks clears them. File lookups check the cached mod's
 * LatestFiles and Files before asking the service, and files fetched in a batch are attached back
 * to their mod.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Common.Retry.Strategy;
using Dratavo.Domain.Mods;
using Dratavo.Domain.Mods.Files;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Utilities;
using Dratavo.Server.Communication;
using Dratavo.Server.Communication.Exceptions;

namespace Dratavo.Radium.Addons
{
    public class InstalledModRepository : BaseAddonServiceDatabase<int, BrowsableAddon, BrowsableAddon>, Mods.IInstalledModRepository
    {
        /// <summary>
        /// Attempt count for FetchAddonWithRetries only; the other service calls here build their
        /// ExponentialStrategy with 3.
        /// </summary>
        private const int kNumberOfAttempts = 2;

        /// <summary>
        /// Set only after GetRemoteItemsAsync fetches a non-empty ID list, so GetLastUpdatedAsync
        /// reports DateTime.MinValue until then.
        /// </summary>
        private DateTime _LastFetchTime;
        private readonly ILogger _logger;
        private readonly IAddonServiceClient _addonServiceClient;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly ISettingsRepository _settingsRepository;

        public InstalledModRepository(ILogger logger, IAddonServiceClient addonServiceClient, IGameInstanceRepository gameInstanceRepository, ISettingsRepository settingsRepository)
            : base(null)
        {
            _logger = logger;
            _addonServiceClient = addonServiceClient;
            _gameInstanceRepository = gameInstanceRepository;
            _settingsRepository = settingsRepository;
        }

        /// <summary>
        /// Static, so it is shared by every repository instance; UpdateAddon sets the entry for
        /// each ID it handles to false, whatever the outcome.
        /// </summary>
        private static readonly ConcurrentDictionary<int, bool> _addonUpdatesPending = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Negative cache: UpdateAddon returns null for these IDs without calling the service until
        /// DoPeriodicTasks empties the list.
        /// </summary>
        private List<int> _failedAddonIds = new List<int>();

        public override string GetFriendlyName() => "InstalledAddons";
        
        public BrowsableAddon GetAddonById(int ID, bool fetchFromService = true)
        {
            // IDs of zero or below never reach the cache or the service.
            if (ID <= 0)
            {
                return null;
            }

            // A cache hit always wins; only on a miss with fetchFromService true does it go to
            // UpdateAddon, which in turn reads its result back through this method.
            return Collection.TryGetValue(ID, out var addon) ? addon : fetchFromService ? UpdateAddon(ID) : null;
        }

        public override Task<DateTime?> GetLastUpdatedAsync() => Task.FromResult((DateTime?)_LastFetchTime);

        protected override async Task<IEnumerable<BrowsableAddon>> GetRemoteItemsAsync()
        {
            var addons = new List<BrowsableAddon>();

            var ids = GetInstalledAddonIds();

            // With no reserved IDs the service is not called, the timestamp stays unchanged, and
            // an empty array is returned.
            if (!ids.IsEmpty())
            {
                var result = await _addonServiceClient.GetModsAsync(ids.ToArray());
                // A null response is a failure and throws, while an empty one still counts as a
                // fetch and updates the timestamp.
                if (result == null)
                {
                    throw new Exception("Failed to fetch installed addon database");
                }
                if (result.Any())
                {
                    var browsableAddons = ToBrowsableAddons(result);
                    addons.AddRange(browsableAddons);
                }

                _LastFetchTime = DateTime.UtcNow;
            }

            return addons.ToArray();
        }

        protected override bool ProcessRemoteItems(IEnumerable<BrowsableAddon> items)
        {
            // Existing entries keep their BrowsableAddon object and only have their parent
            // replaced. The first exception logs and returns false, leaving earlier items merged
            // and skipping the rest.
            foreach (var addon in items)
            {
                try
                {
                    if (addon == null)
                    {
                        continue;
                    }

                    if (Collection.TryGetValue(addon.ModID, out var existingAddon))
                    {
                        // An incoming mod without files inherits the cached file dictionary, so a
                        // refresh does not drop files gathered earlier by AddToModCache.
                        if (addon.ParentAddon.Files == null || addon.ParentAddon.Files.Count == 0)
                        {
                            addon.ParentAddon.Files = existingAddon.ParentAddon.Files;
                        }

                        existingAddon.UpdateParentAddOn(addon.ParentAddon);
                    }
                    else
                    {
                        // The update delegate makes the new addon replace any entry added between
                        // the TryGetValue check and this call.
                        Collection.AddOrUpdate(addon.ModID, addon, (i, browsableAddon) => addon);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    return false;
                }
            }
            return true;
        }

        private List<int> GetInstalledAddonIds()
        {
            var ids = new List<int>();
            foreach (var instance in _gameInstanceRepository.GetAll())
            {
                var instanceAddons = instance.ReservedAddonIds;
                // Except against the accumulated list keeps IDs unique; for example, instance A
                // reserving [1,2] and B reserving [2,3] gives [1,2,3].
                ids.AddRange(instanceAddons.Except(ids));
            }
            return ids;
        }

        /// <summary>
        /// Exposes the base class's dictionary directly, so callers share and can modify the same
        /// cache.
        /// </summary>
        public ConcurrentDictionary<int, BrowsableAddon> Collection => _collection;

        public BrowsableAddon UpdateAddon(int addonID)
        {
            try
            {
                // A known failure returns null at once; the finally block still runs.
                if (_failedAddonIds.Contains(addonID))
                {
                    return null;
                }
                var mod = FetchAddonWithRetries(addonID);
                
                if (mod != null)
                {
                    var browsableAddons = ToBrowsableAddons(new List<Mod>() { mod });
                    ProcessRemoteItems(browsableAddons);
                }
                else
                {
                    // When no mod came back but the ID is already cached, the cached entry is kept
                    // and returned; only unknown IDs are recorded as failed.
                    if (IsKnownAddOn(addonID))
                    {
                        GetAddonById(addonID);
                    }
                    else
                    {
                        _failedAddonIds.Add(addonID);
                        return null;
                    }
                }

                // Re-reading from Collection returns the merged object, which is the existing
                // instance when the ID was already cached, not the freshly built wrapper.
                return GetAddonById(addonID);
            }
            catch (Exception ex)
            {
                // Exceptions, including those from exhausted retries, do not add the ID to the
                // failed list, so the next call tries the service again.
                _logger.Error(ex, "Failed to get addon from service!");
                return null;
            }
            finally
            {
                // Runs on every path, including the early returns.
                _addonUpdatesPending[addonID] = false;
            }
        }
        
        public async Task UpdateAddonsAsync(int[] addonIDs)
        {
            // A null or empty array is a no-op, with no service call.
            if (addonIDs == null || !addonIDs.Any())
            {
                return;
            }

            try
            {
                var addonList = await _addonServiceClient.GetModsAsync(addonIDs);
                if (addonList != null && addonList.Any())
                {
                    var browsableAddons = ToBrowsableAddons(addonList);
                    ProcessRemoteItems(browsableAddons);
                }
                else
                {
                    // An empty or null response is thrown only so the catch below logs it; this
                    // method never passes service failures on to the caller, and the result of
                    // ProcessRemoteItems is ignored.
                    throw new Exception("Failed updating mods");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to get addons from service!");
            }
        }

        public void DoPeriodicTasks()
        {
            // Refresh the list of addons that could not be found. Stale data will be cleared.
            _failedAddonIds.Clear();
        }

        /// <summary>
        /// Get an addon file info by the addon ID and file ID combined. If cache is 
        /// disabled or the very first check fails, it will fetch the file 
        /// information from the server.
        /// </summary>
        /// <param name="addonID">The addon's ID.</param>
        /// <param name="fileID">The file info's ID of the addon, retrieved by ProjectFileID in a File struct.</param>
        /// <param name="searchInCache">If available, search for the file in the cache. If false, always fetch the file info from the server.</param>
        /// <returns>The addon file info matching the addon ID and file ID combined.</returns>
        public Domain.Mods.Files.ModFile GetAddonFileById(int addonID, int fileID, bool searchInCache = true)
        {
            // The cache probe passes cacheOnly false, so it may fetch the mod from the service
            // even when searchInCache is false and the probe's result is then discarded.
            var modFile = GetModFileFromCachedMod(addonID, fileID, false);
            if(modFile != null && searchInCache)
            {
                return modFile;
            }

            try
            {
                return Retry.Do(() => _addonServiceClient.GetAddonFile(addonID, fileID),
                    new ExponentialStrategy(3),
                    "InstalledAddonDatabase -> GetAddonFileById",
                    ex => ex is OfflineNetworkException);
            }
            catch (Exception ex)
            {
                // Service errors end in a log entry and a null result rather than an exception.
                _logger.Error(ex, "GetAddOnFileById Exception!");
                return null;
            }
        }

        /// <summary>
        /// Cache hits come first in the result, followed by server results, so the input order is
        /// not kept. Misses are fetched in one batch by file ID alone, and each fetched file is
        /// then attached to its mod.
        /// </summary>
        public async Task<IEnumerable<ModFile>> GetModFilesAsync(IEnumerable<ModFilePair> modFilePairs)
        {
            if (modFilePairs == null)
            {
                throw new ArgumentNullException(nameof(modFilePairs));
            }
            if (!modFilePairs.Any())
            {
                return Enumerable.Empty<ModFile>();
            }

            var remainingIds = new List<int>();
            var modFiles = new List<ModFile>();
            foreach (var modFilePair in modFilePairs)
            {
                // cacheOnly true means an uncached mod causes no service call here; its file
                // simply goes to the batch.
                var modFile = GetModFileFromCachedMod(modFilePair.ModId, modFilePair.FileId, true);
                if (modFile != null)
                {
                    modFiles.Add(modFile);
                }
                else
                {
                    remainingIds.Add(modFilePair.FileId);
                }
            }

            if (remainingIds.Any())
            {
                var remainingModFiles = await GetModFilesFromServerAsync(remainingIds);
                
                if (remainingModFiles != null)
                {
                    foreach (var modFile in remainingModFiles)
                    {
                        // AddToModCache may fetch the file's parent mod from the service if it is
                        // not cached.
                        AddToModCache(modFile);
                    }
                    modFiles.AddRange(remainingModFiles);
                }
            }

            return modFiles;
        }

        public async Task UpdateAddonFilesAsync(BaseAddon addon)
        {
            if (addon is null)
            {
                return;
            }

            // Don't update if caching is on and the files are still valid.
            if (_settingsRepository.CacheSettings.EnableModsCache && !addon.IsFilesCacheExpired)
            {
                return;
            }

            try
            {
                // The lambda always returns null; the ModFile type argument only satisfies
                // DoAsync, and the results are written onto the addon instead.
                await Retry.DoAsync<ModFile>(async () =>
                {
                    var files = await _addonServiceClient.GetAddonFilesAsync(addon.ParentAddon.Id);
                    if (files == null)
                    {
                        // A null file list leaves Files and FilesCacheDate untouched, so the addon
                        // stays expired and the next call tries again.
                        _logger.Warn($"Mod {addon.ParentAddon.Id} files not found");
                        return null;
                    }
                    addon.Files = files.ToArray();
                    addon.FilesCacheDate = DateTime.UtcNow;
                    return null;
                },
                    new ExponentialStrategy(3),
                    "InstalledAddonDatabase -> UpdateAddonFiles",
                    ex => ex is OfflineNetworkException);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetAddonFiles Exception!");
            }
        }

        /// <summary>
        /// Updates the cached mods based on the list of cached IDs. It may call the service REST method GetAddOns to get data or retrieve it from the local cache.
        /// </summary>
        /// <param name="modIds">A list of addons IDs to store in cache.</param>
        /// <param name="forceUpdate">If false then this function will get the addon data from the local cache.  If the cache has expired then it will
        /// call GetAddOns on the service to get update data.</param>
        public void UpdateCache(IEnumerable<int> modIds, bool forceUpdate)
        {
            // A null or empty sequence is a no-op.
            if (modIds == null || !modIds.Any())
            {
                return;
            }

            // Only zeros are removed, and the filter is lazy; in the forced path, duplicates pass
            // through unchanged.
            modIds = RemoveAddonIdZero(modIds);

            IEnumerable<int> ids = null;
            BrowsableAddon[] addonList = null;

            if (forceUpdate)
            {
                ids = modIds;
            }
            else
            {
                // IDs not yet cached are fetched. Cached ones are fetched when expired or when the
                // mods cache is disabled, and are skipped when the expiry flag is unavailable. For
                // example, with the cache enabled, cached unexpired ID 5 is skipped while uncached
                // ID 7 is fetched.
                var results = modIds.Distinct().Where(p =>
                {
                    if (p == 0)
                    {
                        return false;
                    }
                    if (!IsKnownAddOn(p))
                    {
                        return true;
                    }
                    // fetchFromService false keeps this filter from calling the service per ID.
                    var expired = GetAddonById(p, false)?.ParentAddon?.IsCacheExpired;

                    if (expired == null)
                    {
                        return false;
                    }

                    return expired == true || !_settingsRepository.CacheSettings.EnableModsCache;
                });
                // Materialized so the predicate runs once, instead of again at Any and at GetMods.
                ids = results.ToList();
            }

            if (!ids.Any())
            {
                return;
            }

            try
            {
                Retry.Do(() =>
                {
                    var result = _addonServiceClient.GetMods(ids);
                    if (result == null)
                    {
                        // A null response is only logged, and nothing in the cache changes.
                        _logger.Warn("Mods not found " + string.Join(", ", ids) + " on server");
                        return;
                    }
                    addonList = ToBrowsableAddons(result);
                    // Merging happens inside the retried delegate, so a failure while merging is
                    // handled by the same Retry.Do call.
                    ProcessRemoteItems(addonList);
                }, new ExponentialStrategy(3),
                    "InstalledAddonDatabase -> GetAddons",
                    ex => ex is OfflineNetworkException);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "UpdateCache Exception!");
            }
        }

        public async Task<IEnumerable<ModFile>> GetModFilesFromServerAsync(IEnumerable<int> modFileIds) =>
            await Retry.DoAsync<IEnumerable<ModFile>>(async () =>
            {
                // A null response from the service becomes an empty sequence, so callers can
                // enumerate it directly.
                return await _addonServiceClient.GetAddonFilesAsync(modFileIds) ??
                    Enumerable.Empty<ModFile>();
            },
            new ExponentialStrategy(3),
            "InstalledAddonDatabase -> GetModFilesFromServer",
            ex => ex is OfflineNetworkException);

        private bool IsKnownAddOn(int addonID) => Collection.ContainsKey(addonID);

        /// <summary>
        /// Adds the mod file to its mod's cached list of files if available.
        /// </summary>
        /// <param name="modFile">The mod file containing the ModID and file id.</param>
        private void AddToModCache(ModFile modFile)
        {
            // Uses the default fetchFromService, so an uncached parent may be fetched; if it still
            // cannot be resolved, the file is dropped.
            var cachedMod = GetAddonById(modFile.ProjectId);
            if (cachedMod?.ParentAddon == null)
            {
                return;
            }
            if(cachedMod.ParentAddon.Files == null)
            {
                cachedMod.ParentAddon.Files = new Dictionary<int, ModFile>();
            }
            // An entry already present for the file ID is kept, not overwritten.
            if(!cachedMod.ParentAddon.Files.ContainsKey(modFile.Id))
            {
                cachedMod.ParentAddon.Files.Add(modFile.Id, modFile);
            }
        }

        /// <summary>
        /// Attempts to find the mod file from the cached mod.
        /// </summary>
        /// <param name="modId">The parent mod id.</param>
        /// <param name="fileId">The mod file id.</param>
        /// <param name="cacheOnly">If true, will not fetch if the cached list of files don't exist or does not contain the file id.</param>
        /// <returns>Null if the mod in cache doesn't contain the mod file id.</returns>
        private ModFile GetModFileFromCachedMod(int modId, int fileId, bool cacheOnly = false)
        {
            var cachedMod = GetAddonById(modId, !cacheOnly);

            if(cachedMod == null || cachedMod.ParentAddon == null)
            {
                return null;
            }

            // LatestFiles is searched before the Files dictionary, so a match there wins.
            ModFile modFile = cachedMod.ParentAddon.LatestFiles?.FirstOrDefault(p => p.Id == fileId);
            if (modFile != null)
            {
                return modFile;
            }

            // The null-coalescing false treats a missing Files dictionary as a miss.
            if (cachedMod.ParentAddon.Files?.TryGetValue(fileId, out modFile) ?? false)
            {
                return modFile;
            }

            return null;
        }

        /// <summary>
        /// Removes all addon ids equal to 0.
        /// </summary>
        /// <param name="addonIDs">A list of addon IDs.</param>
        /// <returns>The same list without any addon id == 0.</returns>
        private IEnumerable<int> RemoveAddonIdZero(IEnumerable<int> addonIDs)
        {
            var ids = addonIDs.Where(id => id != 0);
            return ids;
        }

        /// <summary>
        /// A null from GetMod is turned into an exception so that Retry.Do sees the attempt as
        /// failed.
        /// </summary>
        private Mod FetchAddonWithRetries(int addonID) => Retry.Do(() => _addonServiceClient.GetMod(addonID) ??
                throw new Exception($"Failed to get mod {addonID}."),
            new ExponentialStrategy(kNumberOfAttempts),
            "InstalledAddonDatabase -> FetchAddonWithRetries",
            ex => ex is OfflineNetworkException);

        private static BrowsableAddon[] ToBrowsableAddons(IEnumerable<Mod> result) =>
            result.Select(a =>
            {
                // Stamps each passed Mod with the current UTC time, changing the caller's objects,
                // before wrapping it.
                a.CacheDate = DateTime.UtcNow;
                return new BrowsableAddon(a);
            }).ToArray();

        protected override Task<DateTime?> GetServiceTimestampAsync() => Task.FromResult<DateTime?>(DateTime.MaxValue);
    }
}
