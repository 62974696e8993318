using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Domain.Mods;
using Dratavo.Domain.Mods.Files;
using Dratavo.Radium.Addons;

namespace Dratavo.Radium.Mods
{
    /// <summary>
    /// Cache of installed addon data, fetched from the add-on service when missing or expired.
    /// </summary>
    public interface IInstalledModRepository
    {
        /// <summary>
        /// Loads the cache; the flags choose whether data must be present and whether the remote
        /// copy is refreshed.
        /// </summary>
        Task InitializeAsync(bool requireData, bool updateRemoteCache);

        /// <summary>
        /// Updates the list of Addons tracked by the cache.
        /// </summary>
        /// <param name="addonIDs">The list of mod id's to update.</param>
        Task UpdateAddonsAsync(int[] addonIDs);

        /// <summary>
        /// Updates the cached mods based on the list of cached IDs. It may call the service REST method GetAddOns to get data or retrieve it from the local cache.
        /// </summary>
        /// <param name="addonIDs">A list of addons IDs to store in cache.</param>
        /// <param name="forceUpdate">If false then this function will get the addon data from the local cache.  If the cache has expired then it will
        /// call GetAddOns on the service to get update data.</param>
        void UpdateCache(IEnumerable<int> addonIDs, bool forceUpdate);

        /// <summary>
        /// Get an addon file info by the addon ID and file ID combined. If cache is 
        /// disabled or the very first check fails, it will fetch the file 
        /// information from the server.
        /// </summary>
        /// <param name="addonID">The addon's ID.</param>
        /// <param name="fileID">The file info's ID of the addon, retrieved by ProjectFileID in a File struct.</param>
        /// <param name="searchInCache">If true, search the cache for the file.  If false, always fetch the file info from server.</param>
        /// <returns>The addon file info matching the addon ID and file ID combined.</returns>
        ModFile GetAddonFileById(int addonID, int fileID, bool searchInCache = true);

        /// <summary>
        /// Gets an <see cref="BrowsableAddon"/> by id.
        /// </summary>
        /// <param name="ID">The mod's unique identifier.</param>
        /// <param name="fetchFromService">If true, will update from the backing service. If false, will attempt to retrieve from cache.</param>
        /// <returns>An <see cref="BrowsableAddon"/> on success, null otherwise.</returns>
        BrowsableAddon GetAddonById(int ID, bool fetchFromService = true);

        /// <summary>
        /// Gets all <see cref="ModFile"/>s specified by the <see cref="modFilePairs"/>.
        /// </summary>
        /// <param name="modFilePairs">ModIds and FileIds pairs to fetch.</param>
        /// <returns>A collection of <see cref="ModFile"/>s.</returns>
        Task<IEnumerable<ModFile>> GetModFilesAsync(IEnumerable<ModFilePair> modFilePairs);

        /// <summary>
        /// Gets the mod files with the specified ids from the backing service.
        /// </summary>
        /// <param name="modFileIds">The ids of the mod files.</param>
        /// <returns>The fetched <see cref="ModFile"/>s, or an empty collection if none were returned.</returns>
        Task<IEnumerable<ModFile>> GetModFilesFromServerAsync(IEnumerable<int> modFileIds);

        /// <summary>
        /// Gets the addon with the given ID. Calls the Addon Service to update the addon information.
        /// </summary>
        BrowsableAddon UpdateAddon(int addonID);

        /// <summary>
        /// Updates the addon files.
        /// </summary>
        /// <param name="addon">The addon whose files are updated.</param>
        Task UpdateAddonFilesAsync(BaseAddon addon);

        /// <summary>
        /// Can be called periodically to flush the internal caches.
        /// </summary>
        void DoPeriodicTasks();
    }
}
