using System.Collections.Generic;
using System.Linq;
using System;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Addons;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.Packs;
using Dratavo.Radium.Games;
using Dratavo.Radium.Utilities;
using Dratavo.Radium.Utility;
using Dratavo.AddOns;
using Dratavo.Radium.Enumerations;
using Dratavo.Radium.Diagnostics;
using Dratavo.Radium.Addons.Installing;
using Dratavo.Radium.Desktop.Utility;

namespace Dratavo.Radium.Desktop.Adapters
{
    /// <summary>
    /// Provides methods to assist with managing addons
    /// </summary>
    public partial class AddonAdapter : IAddonAdapter, IDesktopAdapter
    {
        /// <summary>
        /// Gets the changelog of an addon file
        /// </summary>
        /// <param name="addonID">The ID of the addon</param>
        /// <param name="fileID">The ID of the addon's file</param>
        /// <returns>The changelog for the given addon file</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetAddonChangelog(int addonID, int fileID)
        {
            /// Get the addon
            return TaskEx.TryRun(() => AddonDatabaseManager.Instance.GetAddonFileChangeLogById(addonID, fileID), null, null).Result;
        }

        /// <summary>
        /// Gets all the files for an addon
        /// </summary>
        /// <param name="gameID">The ID of the game that the addon belongs to</param>
        /// <param name="addonID">The ID of the addon that will have its files returned</param>
        /// <param name="gameVersion">The version of the game to use to filter the addon files list</param>
        /// <param name="shouldDisplayAlternateFiles">A value indicating whether or not to return alternate files</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AddonFileInfo[] GetAddonFiles(int gameID, int addonID, string gameVersion = null, bool shouldDisplayAlternateFiles = false)
        {
            var addon = AddonDatabaseManager.Instance.GetByGameID(gameID).GetAddOnById(addonID, false);
            if (addon == null)
            {
                // Null, not an empty array, tells the caller the addon was not found for this
                // game.
                return null;
            }

            /// load files
            TaskEx.TryRun(() => addon.LoadFiles()).Wait();

            /// Only display alternate files if there are any
            if (!addon.Files.Any(a => a.IsAlternate))
            {
                // With no alternate files present, the non-alternate list is shown even if
                // alternates were asked for.
                shouldDisplayAlternateFiles = false;
            }

            /// Filter the addon files to the ones that support the game version
            if (gameVersion != null)
            {
                // The version filter draws on the parent's full file set and ignores
                // shouldDisplayAlternateFiles, so alternate and non-alternate files are mixed.
                return addon.ParentAddOn.Files.Values.Where(a => a.GameVersionSupport(gameVersion)).ToAddonFileInfos();
            }
            else
            {
                return addon.Files.Where(f => f.IsAlternate == shouldDisplayAlternateFiles).ToAddonFileInfos();
            }
        }

        /// <summary>
        /// Triggers the launch of an addon's website in the default browser
        /// </summary>
        /// <param name="gameInstanceID">The UUID of the game instance</param>
        /// <param name="addonID">The ID of the addon to open the website for</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OpenAddonWebsite(System.Guid gameInstanceID, int addonID)
        {
            var addon = GetAddonInstance(gameInstanceID, addonID);
            // Nothing happens if the addon is not installed in that instance or has no website.
            if (addon == null || addon.ParentAddOn.WebSiteURL.IsNullOrEmpty())
            {
                return;
            }

            /// Trigger the browser launch
            LinkUtility.LaunchWebsite(addon.ParentAddOn.WebSiteURL);
        }

        /// <summary>
        /// Utility function to try and obtain an addon as well as the installed instance
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private AddonInstance GetAddonInstance(Guid gameInstanceID, int addonID)
        {
            var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (instance == null)
            {
                return null;
            }

            return instance.GetAddOnById(addonID);
        }

        /// <summary>
        /// Gets all the attachments for the addon
        /// </summary>
        /// <param name="addonID">The ID of the addon to return attachments for</param>
        /// <returns>All the attachments stored for the addon</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AddonAttachmentInfo[] GetAddonAttachments(Guid gameInstanceID, int addonID)
        {
            var addon = GetAddonInstance(gameInstanceID, addonID);
            // Returns null both when the addon is not installed and when it has no attachments, so
            // callers cannot tell the two apart.
            if (addon == null || addon.ParentAddOn.Attachments == null)
            {
                return null;
            }

            return addon.ParentAddOn.Attachments.ToAddonAttachmentInfos();
        }

        /// <summary>
        /// Saves an addon pack
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance to save</param>
        /// <param name="name">The name of the pack we are saving</param>
        /// <param name="useLatestFile">Whether or not to save the pack with the latest revision of the addon</param>
        /// <param name="addonIDs">The list of addon IDs to include in the pack</param>
        /// <returns>The pack that was generated</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SaveAddonPackInfo SaveAddonPack(Guid gameInstanceID, string name, bool useLatestFile, int[] addonIDs)
        {
            var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (instance == null)
            {
                // A missing instance reports a failed result rather than returning null, so
                // callers can always read the result code.
                return new SaveAddonPackInfo(ESavePackResult.Failed, null);
            }

            return PackManager.SavePack(instance, name, useLatestFile, addonIDs);
        }

        #region Addons

        /// <summary>
        /// Gets a page of addons
        /// </summary>
        /// <param name="gameID">The ID of the game to get addons for</param>
        /// <param name="search">The search value to filter by</param>
        /// <param name="categoryID">The category to filter addons by</param>
        /// <param name="sort">The sort operation to apply to the retrieved addons</param>
        /// <param name="index">The index of the page of results to get</param>
        /// <param name="count">The number of addons per page</param>
        /// <param name="isSortDescending">Whether or not to sort in a descending order</param>
        /// <param name="sectionID">The section ID of the módule we're browsing from</param>
        /// <param name="gameVersion">The game version to use for filtering module results</param>
        /// <returns>The page of addons</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AddonInfo[] GetAddonsByPage(int gameID, string search, int categoryID, BrowsableAddonSort sort, int index, int count, bool isSortDescending, int sectionID = -1, string gameVersion = null)
        {
            var addons = GetAddons(gameID, sectionID);

            return FilterAddons(addons, search, categoryID, sort, index, count, isSortDescending, null, gameVersion);
        }

        /// <summary>
        /// Gets a list of the listed addons for a game
        /// </summary>
        /// <param name="gameID">The game ID of the game to filter addons based on</param>
        /// <param name="sectionID">The section ID of the módule we're browsing from</param>
        /// <returns>List of addons</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static BrowsableAddon[] GetAddons(int gameID, int sectionID)
        {
            /// Load the database
            var addons = AddonDatabaseManager.Instance.GetByGameID(gameID).Items ?? new BrowsableAddon[0];

            /// Calculate the ranks before any filtering takes place
            CalculateRanks(addons);

            /// Don't filter by section if we don't need to
            if (sectionID == -1)
            {
                // -1 means no section filter. Any other value keeps only addons whose parent lists
                // that section.
                return addons;
            }

            /// Force section ID hack
            return addons.Where(a =>
            {
                return a.ParentAddOn != null && a.ParentAddOn.Sections.Values.Any(check => check.ID == sectionID);
            }).ToArray();
        }

        /// <summary>
        /// Calculates ranks for all the addons passed, even if the caller filters the results out
        /// </summary>
        /// <param name="addons">List of addons</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void CalculateRanks(BrowsableAddon[] addons)
        {
            /// Sort by featured
            var ranked = OrderAddons(addons, BrowsableAddonSort.Featured, null, true);

            // Rank used for every non-featured addon whose popularity rank is not above 0, so it
            // sorts after real ranks. Featured addons keep whatever rank they already had.
            var rank = 999999;
            // Ranks are written onto the shared database items before any section, version, search
            // or category filter runs, so a rank reflects the addon's place in the whole game
            // list, not in the filtered page.
            foreach (var addon in ranked)
            {
                /// Get the data
                var info = addon.ParentAddOn;
                // Convert.ToBoolean accepts the IsFeatured value whatever its numeric or boolean
                // form; featured addons and those without parent data are skipped and keep their
                // previous Rank.
                if (info == null || Convert.ToBoolean(info.IsFeatured))
                {
                    continue;
                }

                /// If popularity is not above 0, force to 999999
                addon.Rank = info.GamePopularityRank > 0 ? info.GamePopularityRank : rank;
            }
        }

        /// <summary>
        /// Filters addons
        /// </summary>
        /// <param name="addons">The raw list of addons to filter from</param>
        /// <param name="search">The search value to filter by</param>
        /// <param name="categoryID">The category to filter addons by</param>
        /// <param name="sort">The sort operation to apply to the retrieved addons</param>
        /// <param name="index">The index of the page of results to get</param>
        /// <param name="count">The number of addons per page</param>
        /// <param name="isSortDescending">Whether or not to sort in a descending order</param>
        /// <param name="gameVersion">The game version to use for filtering module results</param>
        /// <param name="featuredContentItems">The display indexes for the featured content</param>
        /// <returns>The filtered list</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static AddonInfo[] FilterAddons(BrowsableAddon[] addons, string search, int categoryID, BrowsableAddonSort sort, int index, int count, bool isSortDescending, FeaturedDisplayIndexItem[] featuredContentItems, string gameVersion)
        {
            /// Handle filtering for the game version
            if (gameVersion != null)
            {
                // This runs before the null check below, so a null addons array with a game
                // version throws here. Addons without parent data are dropped here, as OrderAddons
                // would drop them later anyway.
                addons = addons.Where(a => a.ParentAddOn != null && a.ParentAddOn.SupportsGameVersion(gameVersion)).ToArray();
            }

            /// Make sure we have addons at a minimum
            if (addons == null)
            {
                return new AddonInfo[] { };
            }

            IEnumerable<BrowsableAddon> query = addons;

            /// Filter down by search query
            if (!string.IsNullOrEmpty(search))
            {
                var searchLowered = search.ToLower();
                // The search is case-insensitive and matches any part of the name. Addons with no
                // name never match a non-empty search.
                query = query.Where(a => a.Name != null && a.Name.ToLower().Contains(searchLowered));
            }

            /// Filter by category if needed
            if (categoryID > 0)
            {
                // Category IDs of 0 or below mean no category filter.
                query = query.Where(a =>
                {
                    return a.HasCategory(categoryID);
                });
            }

            /// Perform the sorting
            var queryOut = OrderAddons(query, sort, featuredContentItems, isSortDescending);

            /// Apply paging
            queryOut = queryOut.Skip(index).Take(count);

            return queryOut.ToAddonInfos();
        }

        /// <summary>
        /// Sorts addons
        /// </summary>
        /// <param name="addons">The addons to sort</param>
        /// <param name="sort">The sort operation to apply</param>
        /// <param name="featuredContentItems">The display indexes for the featured content</param>
        /// <param name="isSortDescending">Whether or not to sort in a descending order</param>
        /// <returns>The sorted addons</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static IEnumerable<BrowsableAddon> OrderAddons(IEnumerable<BrowsableAddon> addons, BrowsableAddonSort sort, FeaturedDisplayIndexItem[] featuredContentItems, bool isSortDescending)
        {
            // Every sort below reads ParentAddOn, so addons without it are dropped here; callers
            // lose them from every page, not only from the sorted order.
            addons = addons.Where(a => a.ParentAddOn != null);

            switch (sort)
            {
                case BrowsableAddonSort.Featured:
                    if (featuredContentItems != null && featuredContentItems.Any())
                    {
                        // Materialised once so the featured lookup and the Except below work on
                        // the same set instead of enumerating the source twice.
                        var all = addons.ToArray();

                        /// Place the featured content first, in its display order
                        var featured = all
                            .Select(a => new { Addon = a, Item = featuredContentItems.FirstOrDefault(f => f.AddonID == a.ID) })
                            .Where(a => a.Item != null)
                            .OrderBy(a => a.Item.DisplayIndex)
                            .ThenByPopularityDescending(a => a.Addon)
                            .ThenByName(a => a.Addon)
                            .Select(a => a.Addon)
                            .ToArray();

                        // Except removes the already placed featured items, so no addon appears
                        // twice when the two parts are concatenated. Addons flagged IsFeatured but
                        // absent from the display list still come first within the rest.
                        var rest = all.Except(featured).OrderByDescending(a => Convert.ToInt32(a.ParentAddOn.IsFeatured));
                        // The sort direction only changes the popularity order of the rest; the
                        // featured block above is always in ascending display index.
                        rest = (isSortDescending ? rest.ThenByPopularityDescending() : rest.ThenByPopularity()).ThenByName();
                        return featured.Concat(rest);
                    }

                    // Descending puts IsFeatured addons first, because true converts to 1;
                    // ascending puts them last.
                    var ordered = isSortDescending
                        ? addons.OrderByDescending(a => Convert.ToInt32(a.ParentAddOn.IsFeatured)).ThenByPopularityDescending()
                        : addons.OrderBy(a => Convert.ToInt32(a.ParentAddOn.IsFeatured)).ThenByPopularity();
                    return ordered.ThenByName();

                case BrowsableAddonSort.Popularity:
                    return (isSortDescending ? addons.OrderByPopularityDescending() : addons.OrderByPopularity()).ThenByName();

                case BrowsableAddonSort.LastUpdated:
                    var byDate = isSortDescending
                        ? addons.OrderByDescending(a => a.ParentAddOn.DateModified)
                        : addons.OrderBy(a => a.ParentAddOn.DateModified);
                    // Ties on the modified date are always broken by highest popularity first,
                    // whatever the chosen direction.
                    return byDate.ThenByPopularityDescending().ThenByName();

                case BrowsableAddonSort.Name:
                    if (!isSortDescending)
                    {
                        return addons.OrderByName();
                    }
                    return addons.OrderByNameDescending();

                case BrowsableAddonSort.Author:
                    return (isSortDescending ? addons.OrderByAuthorDescending() : addons.OrderByAuthor()).ThenByPopularityDescending().ThenByName();

                case BrowsableAddonSort.TotalDownloads:
                    var byDownloads = isSortDescending
                        ? addons.OrderByDescending(a => a.ParentAddOn.DownloadCount)
                        : addons.OrderBy(a => a.ParentAddOn.DownloadCount);
                    // Ties on download count are always broken by highest popularity score,
                    // whatever the chosen direction.
                    return byDownloads.ThenByDescending(a => a.ParentAddOn.PopularityScore).ThenByName();

                case BrowsableAddonSort.Category:
                    return (isSortDescending ? addons.OrderByCategoryDescending() : addons.OrderByCategory()).ThenByName();

                case BrowsableAddonSort.GameVersion:
                    return (isSortDescending ? addons.OrderByGameVersionDescending() : addons.OrderByGameVersion()).ThenByName();

                default:
                    if (!isSortDescending)
                    {
                        // Unknown sort values keep the incoming order, which is database order
                        // after the parent-data filter.
                        return addons;
                    }
                    return addons.Reverse();
            }
        }

        #endregion Addons

        #region Addon Updating

        /// <summary>
        /// Checks for updates for all the addons in the given instance
        /// </summary>
        /// <param name="gameInstanceID">The ID of the instance to check</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RefreshAddonInstances(Guid gameInstanceID)
        {
            var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (instance == null)
            {
                return;
            }

            instance.CheckForUpdates(false);
        }

        /// <summary>
        /// Installs an addon
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance to install the addon to</param>
        /// <param name="addonID">The ID of the addon to install</param>
        /// <param name="fileID">The ID of the addon's file to install (latest by default)</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void InstallAddon(Guid gameInstanceID, int addonID, int fileID = -1)
        {
            var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (instance == null )
            {
                return;
            }

            AddOnFile file = null;

            /// Get the database
            var addonDB = AddonDatabaseManager.Instance.GetByGameID(instance.GameTypeID);
            if (addonDB == null)
            {
                return;
            }

            // fileID -1 passes a null file, which InstallAddOn receives as no specific file
            // chosen.
            file = fileID == -1 ? null : addonDB.GetAddOnFileById(addonID, fileID);

            instance.InstallAddOn(addonID, file, false);
        }

        /// <summary>
        /// Installs multiple addons
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance to install the addon to</param>
        /// <param name="addonIDs">The list of addon IDs to install</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void InstallAddons(Guid gameInstanceID, int[] addonIDs)
        {
            var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (instance == null)
            {
                return;
            }

            /// Get the database
            var addonDB = AddonDatabaseManager.Instance.GetByGameID(instance.GameTypeID);
            if (addonDB == null)
            {
                return;
            }

            // Each install looks up the instance and database again by guid. A null addonIDs array
            // throws here.
            foreach (var item in addonIDs)
            {
                InstallAddon(gameInstanceID, item, -1);
            }
        }

        /// <summary>
        /// Uninstalls an addon from a game instance
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance to uninstall from</param>
        /// <param name="addonID">The ID of the addon to uninstall</param>
        /// <param name="uninstallRequiredDependencies">Whether or not to uninstall dependencies that were installed along with the addon </param>
        /// <param name="deleteSavedVariables">Whether or not to uninstall the addons saved variables</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UninstallAddonInstance(Guid gameInstanceID, int addonID, bool uninstallRequiredDependencies = true, bool deleteSavedVariables = true)
        {
            var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (instance == null)
            {
                return;
            }

            /// Get the database
            var addonInstance = instance.GetAddOnById(addonID);
            if (addonInstance == null)
            {
                return;
            }

            // Saved variables are deleted before uninstalling, while the addon instance still
            // exists to locate them.
            if (deleteSavedVariables)
            {
                addonInstance.DeleteSavedVariables();
            }

            addonInstance.Uninstall(false, uninstallRequiredDependencies, false, true);
        }

        /// <summary>
        /// Uninstalls a list of addons
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance to uninstall</param>
        /// <param name="addonIDs">The list of addon IDs to uninstall</param>
        /// <param name="uninstallRequiredDependencies">Whether or not to uninstall dependencies that were installed along with the addon</param>
        /// <param name="deleteSavedVariables">Whether or not to uninstall the addons saved variables</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UninstallAddonInstances(Guid gameInstanceID, int[] addonIDs, bool uninstallRequiredDependencies = true, bool deleteSavedVariables = true)
        {
            var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (instance == null)
            {
                return;
            }

            foreach (var item in addonIDs)
            {
                instance.UninstallAddOn(item, false, uninstallRequiredDependencies, deleteSavedVariables, true);
            }
        }

        /// <summary>
        /// Updates one addon instance
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance to update an addon for</param>
        /// <param name="addonID">The ID of the addon to update</param>
        /// <param name="fileID">The file ID of the addon to update to (latest by default)</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateAddonInstance(Guid gameInstanceID, int addonID, int fileID = -1)
        {
            var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (instance == null)
            {
                return;
            }

            /// Find the database and addon
            var addonInstance = instance.GetAddOnById(addonID);
            if (addonInstance == null)
            {
                return;
            }

            /// Get the database
            var addonDB = AddonDatabaseManager.Instance.GetByGameID(instance.GameTypeID);
            if (addonDB == null)
            {
                return;
            }

            /// Find the file with the latest version
            var file = fileID == -1 ? addonInstance.GetLatestFile() : addonDB.GetAddOnFileById(addonID, fileID);
            if (file == null)
            {
                return;
            }

            /// Run the update
            addonInstance.Update(file, false);
        }

        /// <summary>
        /// Updates a list of addon instances
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance to update</param>
        /// <param name="addonIDs">The list of addon IDs to update (they need to already be installed)</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateAddonInstances(Guid gameInstanceID, int[] addonIDs)
        {
            var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (instance == null)
            {
                return;
            }

            /// Get the database
            var addonDB = AddonDatabaseManager.Instance.GetByGameID(instance.GameTypeID);
            if (addonDB == null)
            {
                return;
            }

            // Addons that are not installed are skipped quietly by UpdateAddonInstance.
            foreach (var item in addonIDs)
            {
                UpdateAddonInstance(gameInstanceID, item, -1);
            }
        }

        /// <summary>
        /// Updates all addon instances that have updates available
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance to update</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateAllAddonInstances(Guid gameInstanceID)
        {
            var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (instance == null)
            {
                return;
            }

            instance.UpdateAll(false);
        }

        /// <summary>
        /// Obtains a list of counts for addon updates available for all game instances
        /// </summary>
        /// <returns>List of addon update counts</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private AddonUpdateCountInfo[] GetAddonUpdateCountInstances()
        {
            var retVal = new Dictionary<int, List<GameInstanceAddonUpdateCount>>();

            /// Iterate over all the installed instances
            foreach (var instance in GameInstanceDatabase.Instance.NonMinecraftGameInstances)
            {
                // Disabled or invalid instances, and games whose addon database is empty, are left
                // out of the counts altogether rather than reported as zero.
                if (!instance.IsEnabled || !instance.IsValid || instance.AddonDatabase.ItemCount <= 0)
                {
                    continue;
                }

                /// find the count that have updates available
                var updateCount = instance.InstalledAddons.Count(a => a.HasUpdate);

                /// Add the count for the game instance
                List<GameInstanceAddonUpdateCount> updates;
                // Instances are grouped by game type, so two installs of the same game share one
                // entry with a count for each instance guid.
                if (!retVal.TryGetValue(instance.GameTypeID, out updates))
                {
                    updates = new List<GameInstanceAddonUpdateCount>();
                    retVal.Add(instance.GameTypeID, updates);
                }

                /// Add the counts
                updates.Add(new GameInstanceAddonUpdateCount(instance.Guid, updateCount));
            }

            return retVal.Select(a => new AddonUpdateCountInfo(a.Key, a.Value.ToArray())).ToArray();
        }

        #endregion Addon Updating

        #region Fuzzy Matching

        /// <summary>
        /// Confirms the fuzzy match status of an addon
        /// </summary>
        /// <param name="addonID">The ID of the addon to confirm</param>
        /// <param name="gameInstanceID">The ID of the game instance of the addon</param>
        /// <param name="shouldUpdate">Whether or not an update should be performed</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ConfirmFuzzyMatch(int addonID, Guid gameInstanceID, bool shouldUpdate)
        {
            var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (instance == null)
            {
                return;
            }

            /// Find the database and addon
            var addonInstance = instance.GetAddOnById(addonID);
            if (addonInstance == null)
            {
                return;
            }

            /// Get the database
            var addonDB = AddonDatabaseManager.Instance.GetByGameID(instance.GameTypeID);
            if (addonDB == null)
            {
                return;
            }

            /// Find the file with the latest version
            var file = addonInstance.GetLatestFile();
            if (file == null)
            {
                return;
            }

            /// Remove the flag
            addonInstance.IsFuzzyMatch = false;
            if (shouldUpdate)
            {
                /// Run the update
                addonInstance.Update(file, false);
            }
        }

        #endregion Fuzzy Matching
    }
}
