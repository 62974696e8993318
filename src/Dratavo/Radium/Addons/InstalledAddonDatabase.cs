/*
 * Caches installed addons as BrowsableAddon wrappers keyed by addon ID and exposes them through a
 * static Instance. The bulk refresh gathers reserved addon IDs from every game instance and
 * fetches them in one call. GetAddonById fetches a missing addon on demand through UpdateAddon,
 * which retries the service call and records IDs that come back empty until DoPeriodicTasks clears
 * them. Fetched addons pass through ToBrowsableAddons, which stamps their cache date, then through
 * ProcessRemoteItems, which updates cached entries in place. Separate calls refresh an addon's
 * file list and description when their own cache dates expire.
 */
using Dratavo.Common.Extensions;
using Dratavo.ServiceClients;
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Radium.Utilities;
using Dratavo.Radium.Addons.ServiceClient;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.Games;
using Dratavo.Common.Environment;
using System.Collections.Concurrent;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Interfaces;

namespace Dratavo.Radium.Addons {
	public class InstalledAddonDatabase : BaseAddonServiceDatabase<int, BrowsableAddon> {
		/// <summary>
		/// Set by the one-argument Initialize and called by NotifyAddonInstanceChanged.
		/// </summary>
		IInstalledAddonDatabaseDelegate _delegate;

		/// <summary>
		/// Shared by all instances; UpdateAddonAsync sets an ID to true, and the finally in
		/// UpdateAddon resets it to false.
		/// </summary>
		private readonly static ConcurrentDictionary<int, bool> _addonUpdatesPending = new ConcurrentDictionary<int, bool>();

		private static readonly InstalledAddonDatabase _instance = new InstalledAddonDatabase();
		public static InstalledAddonDatabase Instance {
			get {
				return InstalledAddonDatabase._instance;
			}
		}

		/// <summary>
		/// IDs the service returned no addon for while they were not cached. UpdateAddon returns
		/// null for them without calling the service until DoPeriodicTasks clears the list.
		/// </summary>
		List<int> _failedAddonIds = new List<int>();

		public InstalledAddonDatabase() : base(p => p.ID) { }

		/// <summary>
		/// Stamped by GetRemoteItems only when there were installed IDs to fetch, and
		/// default(DateTime) before that.
		/// </summary>
		DateTime _LastFetchTime;
		
		/// <summary>
		/// This overload only stores the delegate. Loading data is done by the base Initialize with
		/// boolean arguments.
		/// </summary>
		public void Initialize(IInstalledAddonDatabaseDelegate delegate_ = null) {
			_delegate = delegate_;
		}
		
		public override string GetFriendlyName() {
			return "InstalledAddons";
		}

		/// <summary>
		/// IDs of zero or below return null. On a miss with fetchFromService set, it blocks on a
		/// service fetch through UpdateAddon. Reading Collection directly skips the interval
		/// refresh done by GetCollection.
		/// </summary>
		public BrowsableAddon GetAddonById(int ID, bool fetchFromService=true) {
			if (ID <= 0) {
				return null;
			}

			if (!this.Collection.ContainsKey(ID)) {
				if (!fetchFromService) {
					return null;
				}
				return UpdateAddon(ID);
			} else {
				return this.Collection[ID];
			}
		}

		/// <summary>
		/// Same as GetAddonById, except that a miss calls the service's cached endpoint.
		/// </summary>
		public BrowsableAddon GetAddonByIdWithCache(int ID) {
			if (ID <= 0) {
				return null;
			}

			if (!this.Collection.ContainsKey(ID)) {
				return UpdateAddon(ID, true);
			} else {
				return this.Collection[ID];
			}
		}

		#region Actual Basics

		public override DateTime GetLastUpdated() {
			return _LastFetchTime;
		}

		public override BrowsableAddon[] GetRemoteItems() {
			List<BrowsableAddon> addons = new List<BrowsableAddon>();
			// With no reserved IDs the method returns an empty array and leaves _LastFetchTime
			// unchanged.
			List<int> addonIds = this.GetInstalledAddonIds();
			if (!addonIds.IsEmpty()) {
				ServiceResponse<List<Addon>> response = AddonServiceClient.Instance.GetAddons(addonIds.ToArray());

				// A failed response throws. A successful one with no addons still stamps the fetch
				// time and returns an empty array.
				if (!response.Success) {
					throw new Exception(string.Format("Failed to fetch installed addon database with status code {0}", response.StatusCode));
				}

				if (response != null && response.Success && response.Response != null && response.Response.Count > 0) {
					var browsableAddons = ToBrowsableAddons(response.Response);
					addons.AddRange(browsableAddons);
				}
				_LastFetchTime = DateTime.UtcNow;
			}
			return addons.ToArray();
		}

		/// <summary>
		/// Collects the reserved IDs of every game instance in order of first appearance. Except
		/// also drops repeats within one instance. For example, A [3,5] and B [5,7,7] give [3,5,7].
		/// </summary>
		private List<int> GetInstalledAddonIds() {
			List<int> addonIDs = new List<int>();
			foreach (IGameInstance instance in GameInstanceDatabase.Instance.Collection.Values) {
				IEnumerable<int> reservedAddons = instance.ReservedAddonIds;
				addonIDs.AddRange(reservedAddons.Except(addonIDs));
			}
			return addonIDs;
		}
		#endregion
		#region Helper
		public override ServiceResponse<DateTime> GetServiceTimestamp() {
			return AddonServiceClient.Instance.GetAddonsDatabaseTimestamp();
		}
		#endregion
		#region Process
		/// <summary>
		/// Skips null entries. For a cached ID the cached object is kept and updated from the new
		/// parent addon, so references already held see the change. It borrows the cached file list
		/// when the new one is null or empty. Unknown IDs are added. The first exception logs and
		/// returns false, and items before it stay applied.
		/// </summary>
		public override bool ProcessRemoteItems(BrowsableAddon[] items) {
			foreach (BrowsableAddon addon in items) { 
				try {
					// Getting Invalid response from the server causing empty items
					if (addon == null) {
						continue;
					}

					if (this.Collection.TryGetValue(addon.ID, out BrowsableAddon addonFromcache)) {
						if (addon.ParentAddon.Files == null || addon.ParentAddon.Files.Count == 0) {
							// Copy files from Cache
							addon.ParentAddon.Files = addonFromcache.ParentAddon.Files;
						}
						addonFromcache.UpdateParentAddOn(addon.ParentAddon);
					} else {
						this.Collection.AddOrUpdate(addon.ID, addon, (int i, BrowsableAddon browsableAddon) => addon);
					}
				} catch (Exception ex) {
					this.Logger.Error(ex);
					return false;
				}

			}
			return true;
		}

		public IEnumerable<BrowsableAddon> GetCollectionByGameID(int gameID) {
			// Reads the static Instance rather than this and filters lazily, so results reflect
			// the collection at enumeration time.
			return InstalledAddonDatabase.Instance.Collection.Values.Where(a => a.GameTypeID == gameID);
		}

		#endregion

		/// <summary>
		/// Exposes the base dictionary without the interval check of GetCollection.
		/// </summary>
		public ConcurrentDictionary<int, BrowsableAddon> Collection {
			get {
				return this._collection;
			}
		}

		/// <summary>
		/// A fetched addon is processed and then read back through GetAddonById. If the fetch gives
		/// null but the ID is cached, the cached entry is returned; otherwise the ID is recorded as
		/// failed. Exceptions are logged and give null. The finally clears the pending flag on
		/// every path, including the early returns.
		/// </summary>
		public BrowsableAddon UpdateAddon(int addonID, bool withCache = false) {
			try {
				if (this._failedAddonIds.Contains(addonID)) {
					return null;
				}

				Addon c = FetchAddonWithRetries(addonID, withCache);

				if (c != null) {
					BrowsableAddon[] browsableAddons = InstalledAddonDatabase.ToBrowsableAddons(new List<Addon>() {
						c
					});
					this.ProcessRemoteItems(browsableAddons);
				} else if (this.IsKnownAddOn(addonID)) {
					this.GetAddonById(addonID);
				} else {
					this._failedAddonIds.Add(addonID);
					return null;
				}

				return this.GetAddonById(addonID);

			} catch (Exception ex) {
				this.Logger.Error(ex, "Failed to get addon from service!");
			} finally {
				// Finally if an exception is thrown, we want to reset again
				InstalledAddonDatabase._addonUpdatesPending[addonID] = false;
			}
			return null;
		}

		/// <summary>
		/// Throwing on an unsuccessful response lets Retry.Do treat it as a failed attempt. The
		/// payload of the last response is returned, and it may be null even on success.
		/// </summary>
		private static Addon FetchAddonWithRetries(int addonID, bool withCache) {
			ServiceResponse<Addon> response = null;
			//Retry up to two times. This API call can put us in a lock where no other thread can proceed to perform the call.
			Retry.Do(() => {
				if (withCache) {
					response = AddonServiceClient.Instance.GetAddonWithCache(addonID);
				} else {
					response = AddonServiceClient.Instance.GetAddon(addonID);
				}
				if (!response.Success) {
					throw new Exception(string.Format("Failed to get addon: {0}", response.StatusCode));
				}
			}, TimeSpan.FromSeconds(2), "InstalledAddonDatabase -> FetchAddonWithRetries");
			return response.Response;
		}

        /// <summary>
        /// Unlike UpdateAddon, this batch call has no retry and no failed-ID tracking. An
        /// unsuccessful response is thrown via ResponseException and then logged, so the caller
        /// never sees an error.
        /// </summary>
        public void UpdateAddons(int[] addonIDs, bool withCache = false) {
			if (addonIDs == null || !addonIDs.Any()) {
				return;
			}

			try {
				ServiceResponse<List<Addon>> result = null;
				if (!withCache) {
					result = AddonServiceClient.Instance.GetAddons(addonIDs);
				} else {
					result = AddonServiceClient.Instance.GetAddonsWithCache(addonIDs);
				}

				if (result.Success) {
					BrowsableAddon[] browsableAddons = ToBrowsableAddons(result.Response);
					this.ProcessRemoteItems(browsableAddons);
				} else {
					throw result.ResponseException();
				}
			} catch (Exception ex) {
				this.Logger.Error(ex, "Failed to get addons from service!");
			}
		}

		/// <summary>
		/// Returns at once while an earlier asynchronous fetch for the same ID is still flagged as
		/// pending.
		/// </summary>
		public void UpdateAddonAsync(int addonID) {
			bool pending = false;
			if (InstalledAddonDatabase._addonUpdatesPending.TryGetValue(addonID, out pending) && pending) {
				// Request pending
				return;
			} else {
				Logger.Debug($"Updating addon asynchronously: {addonID} ");
				// start the request
				InstalledAddonDatabase._addonUpdatesPending[addonID] = true;
			}

			TaskEx.TryRun(() => this.UpdateAddon(addonID));
		}

        /// <summary>
        /// Lets UpdateAddon ask the service again for IDs that previously came back empty.
        /// </summary>
        public void DoPeriodicTasks() {
			this._failedAddonIds.Clear();
		}

		#region Install Helpers 

		public override void TaskOnCompleted(InstallTaskCompletedEventArgs args) {
			base.TaskOnCompleted(args);
		}

#endregion
		#region AddOn File 

		/// <summary>
		/// Checks the parent addon's LatestFiles first, then asks the service for the single file.
		/// A null addon or a null LatestFiles returns null without calling the service. Service
		/// failures are logged and give null.
		/// </summary>
		public AddonFile GetAddonFileById(int addonID, int fileID) {
			BrowsableAddon addon = this.GetAddonById(addonID);
			if (addon == null || addon.ParentAddon.LatestFiles == null) {
				return null;
			}

			AddonFile addOnFile = addon.ParentAddon.LatestFiles.FirstOrDefault(p => p.Id == fileID);
			if (addOnFile != null) {
				return addOnFile;
			}

			try {
				ServiceResponse<AddonFile> response = AddonServiceClient.Instance.GetAddonFile(addonID, fileID);
				if (response.Success) {
					return response.Response;
				} else {
					throw new KeyNotFoundException($"Could not fetch addon file from service {addonID}/{fileID}");
				}
			} catch (Exception ex) {
				this.Logger.Error(ex, "GetAddOnFileById Exception!");
			}

			return null;
		}
		public void UpdateAddonFiles(int addonID) {
			try {
				BrowsableAddon addon = this.GetAddonById(addonID);
				this.UpdateAddonFiles(addon);
			} catch (Exception ex) {
				this.Logger.Error(ex, "GetAddonFiles Exception!");
			}
		}
		/// <summary>
		/// Fetches only when the addon's file cache has expired. A failed response logs a warning
		/// and keeps the old files and cache date, so the next call tries again.
		/// </summary>
		public void UpdateAddonFiles(BaseAddon addon) {
			if (addon == null) {
				return;
			}

			try {
				if (addon.IsFilesCacheExpired) {
					ServiceResponse<List<AddonFile>> response = AddonServiceClient.Instance.GetAddonFiles(addon.ParentAddon.Id);
					if (!response.Success) {
						this.Logger.Warn("No files found for addon", new {
							addon.ParentAddon.Id
						});
						return;
					}
					addon.Files = response.Response.ToArray();
					addon.FilesCacheDate = DateTime.UtcNow;
				}
			} catch (Exception ex) {
				this.Logger.Error(ex, "GetAddonFiles Exception!");
			}
		}
		#endregion

		/// <summary>
		/// Refreshes the description only when its cache has expired. A null description keeps the
		/// old text but still resets the cache date, so the service isn't asked again until the
		/// next expiry.
		/// </summary>
		public string UpdateAddonDescription(int addonID) {
			BrowsableAddon addon = this.GetAddonById(addonID);
			if (addon == null) {
				return null;
			}

			try {
				if (addon.ParentAddon.IsDescriptionCacheExpired) {
					string description = AddonServiceClient.Instance.GetAddonDescription(addonID).Response;
					if (description != null) {
						addon.ParentAddon.FullDescription = description;
					}
					addon.ParentAddon.DescriptionCacheDate = DateTime.UtcNow;
				}
			} catch (Exception ex) {
				this.Logger.Error(ex, "GetAddonDescription Exception!");
			}

			return addon.ParentAddon.FullDescription;
		}

		public void UpdateCache(int addonID, bool forceUpdate) {
			this.UpdateCache(new List<int>() {
				addonID
			}, forceUpdate);
		}

		/// <summary>
		/// Runs on the calling thread. Without forceUpdate it fetches only distinct IDs that are
		/// uncached or whose parent addon reports IsCacheExpired. For example, [4,4,9] with 4
		/// cached and fresh fetches [9]. With forceUpdate the list is sent as is, repeats included.
		/// </summary>
		public void UpdateCache(List<int> addonIDs, bool forceUpdate) {
			if (addonIDs == null || addonIDs.Count == 0) {
				return;
			}

			// Removes zeros from the caller's own list, not from a copy.
			RemoveAddonIdZero(addonIDs);

			List<int> idsToFetch = null;
			if (forceUpdate) {
				idsToFetch = addonIDs;
			} else {
				idsToFetch = addonIDs.Distinct().Where(p => {
					if (p == 0) {
						return false;
					} else if (!this.IsKnownAddOn(p)) {
						return true;
					} else {
						return this.GetAddonById(p, false)?.ParentAddon?.IsCacheExpired ?? false;
					}
				}).ToList();
			}
			if (idsToFetch.Count == 0) {
				return;
			}

			BrowsableAddon[] browsableAddons = null;
			try {
                List<Addon> result = AddonServiceClient.Instance.GetAddons(idsToFetch.ToArray()).Response;
                // A null Response means nothing is processed, and exceptions from the call are
                // logged and end the update.
                if (result != null) {
                    browsableAddons = ToBrowsableAddons(result);
				}
			} catch (Exception ex) {
				this.Logger.Error(ex, "UpdateCache Exception!");
				return;
			}
			if (browsableAddons == null) {
				return;
			}
			this.ProcessRemoteItems(browsableAddons);
		}

        static void RemoveAddonIdZero(List<int> addonIDs) {
			addonIDs.RemoveWhere((int id) => {
				return id == 0;
			});
		}

		public bool IsKnownAddOn(int addonID) {
			return this.Collection.ContainsKey(addonID);
        }

        /// <summary>
        /// Same comparison as the base IsCacheExpired, using _LastFetchTime directly. A missing
        /// service timestamp counts as not expired.
        /// </summary>
        public bool IsCacheExpired() {
			DateTime lastUpdated = this._LastFetchTime;
			DateTime? serviceUpdated = this.GetServiceLastUpdated();

			if (serviceUpdated == null) {
				return false;
			}

			return lastUpdated < serviceUpdated;
		}

		/// <summary>
		/// Does nothing when no delegate was passed to Initialize.
		/// </summary>
		internal void NotifyAddonInstanceChanged(AddonInstance addon, params InstalledAddonsChangedReason[] reason) {
			_delegate?.OnAddonInstanceUpdated(addon, reason);
		}

		/// <summary>
		/// Stamps each service Addon's CacheDate with the current UTC time, changing the passed
		/// objects, before wrapping it.
		/// </summary>
		static BrowsableAddon[] ToBrowsableAddons(List<Addon> result) {
			return result.Select(a => {
				a.CacheDate = DateTime.UtcNow;
				return new BrowsableAddon(a);
			}).ToArray();
		}
	}
}
