/*
 * Keeps a per-game cache of browsable add-ons keyed by add-on id, filled from a remote feed by the
 * base cached database and refreshed on demand from the add-on service. Service records reach the
 * shared _collection through ProcessRemoteItems, which updates cached entries in place or adds new
 * ones, and the lookup and refresh methods read that collection. Service calls are skipped when
 * the proxy reports no connection, and failed calls are logged instead of thrown. Install-token
 * property changes and task completion are forwarded as add-on events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using Dratavo.AddOns;
using Dratavo.CloudServices.Client;
using Dratavo.CloudServices.Models.Interfaces.Common;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Base;
using Dratavo.Radium.Desktop;
using Dratavo.Radium.Desktop.Models.Addons;
using Dratavo.Radium.Desktop.Utility;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Networking;

namespace Dratavo.Radium.Addons
{
    public class AddonDatabase : BaseCachedRemoteDatabase<int, BrowsableAddon, AddOn, AddonFeed>
    {
        private static readonly LogCategory Logger = new LogCategory("AddonDatabase");
        /// <summary>
        /// Game this cache belongs to; it names the cache file, selects the feed and is passed with
        /// each raised event.
        /// </summary>
        private readonly int _gameID;

        /// <summary>
        /// Merges a batch of service records into _collection. Null records are skipped, and an
        /// exception is logged per item, so one bad record does not stop the rest. Unknown ids get
        /// a new BrowsableAddon.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ProcessRemoteItems(AddOn[] items)
        {
            foreach (var item in items)
            {
                try
                {
                    if (item == null)
                        continue;
                    BrowsableAddon browsableAddon;
                    if (_collection.TryGetValue(item.Id, out browsableAddon))
                    {
                        // A record with a null or empty file list keeps the cached entry's files
                        // before UpdateParentAddOn swaps in the new record, so a merge never
                        // empties the file list.
                        if (item.Files == null || item.Files.Count == 0)
                            item.Files = browsableAddon.ParentAddOn.Files;
                        browsableAddon.UpdateParentAddOn(item);
                    }
                    else
                    {                        
                        var addon = new BrowsableAddon(item);
                        _collection.AddOrReplace(addon.ID, addon);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
        }

        protected override string RelativeDirectoryPath { [MethodImpl(MethodImplOptions.NoInlining)] get { return "Cache"; } }

        /// <summary>
        /// For game 432 this gives "432-addons.db", placed under the Cache directory.
        /// </summary>
        protected override string Filename{ [MethodImpl(MethodImplOptions.NoInlining)] get { return _gameID + "-addons.db"; }}

        /// <summary>
        /// Drops entries with no name or no default file before the cache is written, so they are
        /// not persisted. A failure while pruning is only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PrepareForSerialization()
        {
            try
            {                
                _collection.RemoveAll(p => p.Name == null);
                _collection.RemoveAll(p => p.DefaultFile == null);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to clean search cache");
            }
        }

        /// <summary>
        /// Walks FeedTimespan values in Enum.GetValues order and picks the first whose numeric
        /// value, read as hours, is greater than the cache age. For a cache 30 hours old, the first
        /// value above 30 wins. If none is large enough, or the pick is Week, the result is -1. A
        /// never-set CacheDate gives a huge age and so -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private FeedTimespan DetermineFeedTimespan()
        {
            double hoursDiff = DateTime.UtcNow.Subtract(CacheDate).TotalHours;
            var chosenFeedTimespan = (FeedTimespan)(-1);
            foreach (FeedTimespan timespan in Enum.GetValues(typeof(FeedTimespan)))
            {
                if (hoursDiff < (int)timespan)
                {
                    chosenFeedTimespan = timespan;
                    break;
                }
            }
            if (chosenFeedTimespan == FeedTimespan.Week)
                chosenFeedTimespan = (FeedTimespan)(-1);
            return chosenFeedTimespan;
        }

        /// <summary>
        /// Single-id form of the list overload below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateCache(int addonID, bool forceUpdate)
        {            
            UpdateCache(new List<int> { addonID }, forceUpdate);
        }

        /// <summary>
        /// Does nothing when offline or given no ids. Without forceUpdate, only ids that are not
        /// cached or whose parent record reports an expired cache are fetched. Forcing fetches
        /// every id given. All ids go to the service in one GetAddOns call. If nothing needs
        /// fetching, or the call fails, no event is raised.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateCache(List<int> addonIDs, bool forceUpdate)
        {
            if (!ServiceProxy.Instance.IsConnected)
            {
                Logger.Info("Not connected to server, denying update request.");
                return;
            }

            if (addonIDs == null || addonIDs.Count == 0)
                return;

            List<int> ids = null;

            if (forceUpdate)
                ids = addonIDs;
            else
                ids = addonIDs.Where(p => !IsKnownAddOn(p) || GetAddOnById(p).ParentAddOn.IsCacheExpired).ToList();

            if (ids.Count == 0)
                return;
            
            AddOn[] ares = null;

            try
            {
                ares = AddOnServiceClient.Instance.Call(c => c.GetAddOns(ids.ToArray()));
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to load data from service.");
                return;
            }

            // A null reply skips the merge, but the load-completed event below is still raised.
            if (ares != null)
                ProcessRemoteItems(ares);

            // A forced call reports a full refresh; otherwise it reports a partial refresh.
            if (forceUpdate)
                Laguna.Addons.RaiseAddonDatabaseLoadCompleted(AddonDatabaseLoadCompletedEventReason.FullRefresh, _gameID);
            else
                Laguna.Addons.RaiseAddonDatabaseLoadCompleted(AddonDatabaseLoadCompletedEventReason.PartialRefresh, _gameID);
        }

        /// <summary>
        /// True once CacheDate has been set past DateTime.MinValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasUpdated(int gameID)
        {
            return CacheDate > DateTime.MinValue;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsKnownAddOn(int addonID)
		{
			return _collection.Contains(addonID);
		}


		/// <summary>
		/// Returns the cached entry if present. Otherwise it returns null, unless fallbackToService
		/// is set. In that case UpdateAddon fetches and merges the record and reads it back, which
		/// still yields null when offline or when the service returns nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public BrowsableAddon GetAddOnById(int addonID, bool fallbackToService = false)
        {
            BrowsableAddon value;
			if (_collection.TryGetValue(addonID, out value))
                return value;

			if (fallbackToService)
				value = UpdateAddon(addonID);

            return value;
        }

        /// <summary>
        /// Returns null when offline, even if the file is cached. The cached add-on's LatestFiles
        /// is searched first. The service is asked for that single file only when it is not found
        /// there. The fetched file is returned but not stored. An uncached add-on or null
        /// LatestFiles returns null without a service call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddOnFile GetAddOnFileById(int addonID, int fileID)
        {
			if (!ServiceProxy.Instance.IsConnected)
				return null;

            var addon = GetAddOnById(addonID);

            if (addon == null || addon.ParentAddOn.LatestFiles == null)
                return null;

            var value = addon.ParentAddOn.LatestFiles.FirstOrDefault(p => p.Id == fileID);
            if (value != null)
                return value;

            try
            {
                value = AddOnServiceClient.Instance.Call(svc => svc.GetAddOnFile(addonID, fileID));
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to load addon data from server.");
                return null;
            }
            
            return value;
        }

        /// <summary>
        /// Uses only the cached entry. An uncached id becomes null, which the overload below
        /// ignores.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateAddonFiles(int addonID)
        {
            try
            {
                var addon = GetAddOnById(addonID);

                UpdateAddonFiles(addon);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to load data from service.");
            }
        }

        /// <summary>
        /// Fetches the full file list only when IsFilesCacheExpired. A null reply leaves Files and
        /// FilesCacheDate untouched, so the next call tries again. A successful fetch stamps
        /// FilesCacheDate with the current UTC time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateAddonFiles(BaseAddon addon)
        {
            if (addon == null)
                return;

			if (!ServiceProxy.Instance.IsConnected)
				return;

            try
            {
                if (addon.IsFilesCacheExpired)
                {
					var files = AddOnServiceClient.Instance.Call(svc => svc.GetAllFilesForAddOn(addon.ParentAddOn.Id));

                    if (files == null)
                        return;

                    addon.Files = files;
                    addon.FilesCacheDate = DateTime.UtcNow;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to load data from service.");
            }
        }

        /// <summary>
        /// Works only for cached add-ons and returns null for others. When connected and the
        /// description cache has expired, it fetches the full text. Offline or after a failed call,
        /// it returns whatever text is already cached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string UpdateAddonDescription(int addonID)
        {
            var addon = GetAddOnById(addonID);

            if (addon == null)
                return null;            

			if (ServiceProxy.Instance.IsConnected)
			{
				try
				{
					if (addon.ParentAddOn.IsDescriptionCacheExpired)
					{
						var fullDescription = AddOnServiceClient.Instance.Call(svc => svc.GetAddOnDescription(addonID));

						if (fullDescription != null)
							addon.ParentAddOn.FullDescription = fullDescription;

						// Stamped even when the service returns null, so a missing description is
						// not requested again until the cache expires.
						addon.ParentAddOn.DescriptionCacheDate = DateTime.UtcNow;
					}
				}
				catch (Exception e)
				{
					Logger.Error(e, "Failed to load addon description.");
				}
			}

            return addon.ParentAddOn.FullDescription;
        }

        /// <summary>
        /// Starts UpdateAddon through TaskEx.TryRun and returns without waiting for or using its
        /// result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateAddonAsync(int addonID)
        {
            Logger.Debug("Attempting to preload addon " + addonID);
            TaskEx.TryRun(() => UpdateAddon(addonID));
        }

        /// <summary>
        /// Requires both a proxy connection and an available network. After merging, it reads back
        /// through GetAddOnById without fallback, so it does not loop back here. A null reply
        /// returns whatever was already cached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BrowsableAddon UpdateAddon(int addonID)
        {
			if (!ServiceProxy.Instance.IsConnected || !NetworkManager.Instance.IsNetworkAvailable)
				return null;
            
            try
            {
                var addon = AddOnServiceClient.Instance.Call(svc => svc.GetAddOn(addonID));

                if (addon != null)
                    ProcessRemoteItems(new AddOn[] { addon });

            	return GetAddOnById(addonID);
            }
            catch (Exception e)
            {
				Logger.Error(e, "Failed to load data from service.");
                return null;
            }

        }

		/// <summary>
		/// Batch refresh with the same connection and network checks as UpdateAddon. It fetches
		/// every id given, with no expiry filter, and raises no load-completed event.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateAddons(int[] addonIDs)
		{
			if (addonIDs == null || !addonIDs.Any() || !ServiceProxy.Instance.IsConnected || !NetworkManager.Instance.IsNetworkAvailable)
				return;

			try
			{
				var addons = AddOnServiceClient.Instance.Call(svc => svc.GetAddOns(addonIDs));
				
				if (addons != null)
					ProcessRemoteItems(addons);
			}
			catch (Exception e)
			{
				Logger.Error(e, "Failed to load data from service.");
			}

		}

		/// <summary>
		/// The setter moves the PropertyChanged subscription from the old token to the new one.
		/// Assigning the same token unsubscribes and resubscribes it, so the handler stays attached
		/// once.
		/// </summary>
		public override InstallToken InstallToken
		{
#pragma warning disable 0108
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return base.InstallToken; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
#pragma warning restore 0108
			{
				if (InstallToken != null)
					InstallToken.PropertyChanged -= InstallTokenOnPropertyChanged;

				base.InstallToken = value;

				if (value != null)
					value.PropertyChanged += InstallTokenOnPropertyChanged;
			}
		}

		/// <summary>
		/// Maps six token property names to progress reasons; any other property change is ignored.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InstallTokenOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "CurrentStatusTitle":
					RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenStatusTitle);
					break;
				case "CurrentStatusText":
					RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenStatusText);
					break;
				case "IsActive":
					RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenIsActive);
					break;
				case "IsPending":
					RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenIsPending);
					break;
				case "Progress":
					RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenProgress);
					break;
				case "IsCancellationRequested":
					RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenIsCancellationRequested);
					break;
			}
		}

		/// <summary>
		/// Sends the reason with the game id and a ToInstallTokenInfo snapshot of the current
		/// token.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RaiseInstallTokenUpdate(InstallTaskProgressReason reason)
		{
			Laguna.Addons.RaiseAddonsDatabaseProgressChanged(reason, _gameID, InstallToken.ToInstallTokenInfo());
		}

        /// <summary>
        /// Rebuilt on every read from the current cache age, so the feed requested changes as the
        /// cache gets older.
        /// </summary>
        public override string RelativeFeedUrl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new AddonFeed(DetermineFeedTimespan(), _gameID).FullRelativeUrlPath;
            }
        }

        /// <summary>
        /// After base handling, only a successful task continues. A remote cache timestamp that
        /// IsCacheExpired rejects triggers a base cache update and a full-refresh event. Otherwise
        /// the event reports the data as loaded from disk.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void TaskOnCompleted(InstallTaskCompletedEventArgs args)
        {
            base.TaskOnCompleted(args);

            if (args.Reason != InstallTaskCompletedReason.Success)
                return;


            long timestamp = GetRemoteCacheTimestamp();

            if (IsCacheExpired(timestamp))
            {
                Logger.Info("Cache times differ, need to update");
                UpdateCache(true, true, false);
                Laguna.Addons.RaiseAddonDatabaseLoadCompleted(AddonDatabaseLoadCompletedEventReason.FullRefresh, _gameID);
            }
            else
            {
                Laguna.Addons.RaiseAddonDatabaseLoadCompleted(AddonDatabaseLoadCompletedEventReason.LoadedFromDisk, _gameID);
            }
        }
    }
}
