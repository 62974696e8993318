namespace Dratavo.Radium.Addons
{
	using Dratavo.AddOns;
	using Dratavo.CloudServices.Client;
	using Dratavo.Common;
	using Dratavo.Common.Base;
	using Dratavo.Common.Extensions;
	using Dratavo.Radium.AddOnService;
	using Dratavo.Radium.Games;
	using Dratavo.Radium.Networking;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Manager class for keeping track of Games and instances of addons.
	/// </summary>
	public class AddonsManager : BaseClass
	{
		public event EventHandler GameInstanceSet;

		public event EventHandler<CEventArgs<int>> AddonScanComplete;

		public event EventHandler<CEventArgs<AddonInstance>> AddonInstalled;

		public event EventHandler<CEventArgs<int>> AddonUninstalled;

		private static readonly Lazy<AddonsManager> LazyInstance = new Lazy<AddonsManager>();

		/// <summary>
		/// Gets the instance of the singleton.
		/// </summary>
		public static AddonsManager Instance
		{
			get
			{
				return LazyInstance.Value;
			}
		}

        /// <summary>
        /// The status text shown when no addons are loaded.
        /// </summary>
        public const string DefaultStatusText = "No Addons Loaded";

		/// <summary>
		/// The format for status text for showing the number of addons and last update.
		/// </summary>
        public const string UpdatedAddonsStatusTextFormat = "{0:###,##} addons, last updated {1}";

		/// <summary>
		/// The property name for <see cref="CurrentGameInstance"/>.
		/// </summary>
		public const string CurrentGameInstancePropertyName = "CurrentGameInstance";

		/// <summary>
		/// The <see cref="AddonGameInstance"/> for the currently selected game.
		/// </summary>
		private AddonGameInstance _CurrentGameInstance;

		/// <summary>
		/// Gets the <see cref="AddonGameInstance"/> for the currently selected game.
		/// </summary>
		public AddonGameInstance CurrentGameInstance
		{
			get
			{
				return _CurrentGameInstance;
			}
			set
			{
				// The equality test skips the swap, but OnGameInstanceSet below still fires on
				// every assignment, including re-assigning the same instance or null.
				if (_CurrentGameInstance != value)
				{
					var previousInstance = _CurrentGameInstance;
					// SetField also raises change notices for CurrentGameInstances and Games,
					// since both are derived from the current instance.
					var valueChanged = SetField(ref _CurrentGameInstance, value, CurrentGameInstancePropertyName, "CurrentGameInstances", "Games");

					if (valueChanged)
					{
						HandleSelectedGameInstanceChanged(previousInstance, _CurrentGameInstance);
					}
				}

				OnGameInstanceSet();
			}
		}

		/// <summary>
		/// Handles any update necessary after the instance changes.
		/// </summary>
		/// <param name="previousInstance">Instance previously stored in CurrentGameInstance.</param>
		/// <param name="currentInstance">Instance stored in CurrentGameInstance now.</param>
		private void HandleSelectedGameInstanceChanged(AddonGameInstance previousInstance, AddonGameInstance currentInstance)
		{
			// Handlers are removed before Shutdown so a late event from the old instance is not
			// passed on as if it came from the new selection.
			if (previousInstance != null)
			{
				previousInstance.ScanComplete -= InstanceScanComplete;
				previousInstance.AddonInstalled -= InstanceAddonInstalled;
				previousInstance.AddonUninstalled -= InstanceAddonUninstalled;
				// Shutdown runs in the background so the setter does not wait on it; it may still
				// be running while the new instance initializes.
				TaskEx.TryRun(() => previousInstance.Shutdown());
			}

			if (currentInstance != null)
			{
				currentInstance.ScanComplete += InstanceScanComplete;
				currentInstance.AddonInstalled += InstanceAddonInstalled;
				currentInstance.AddonUninstalled += InstanceAddonUninstalled;
				// Initialize must finish before the cache check, because the check reads
				// AddonDatabase from the initialized instance.
				TaskEx.TryRun(() =>
				{
					currentInstance.Initialize();
					CheckIfInitialAddonCacheUpdateIsRequired(currentInstance);
				});
			}
		}

		/// <summary>
		/// Event triggered when the user changes the game instance
		/// </summary>
		private void OnGameInstanceSet()
		{
			var handler = GameInstanceSet;
			if (handler != null)
			{
				handler(this, new EventArgs());
			}
		}

		/// <summary>
		/// Passthrough of <see cref="AddonGameInstance.ScanComplete"/>
		/// </summary>
		/// <param name="sender">Sender of the event, the game instance.</param>
		/// <param name="e">Event args containing the total addon count.</param>
		private void InstanceScanComplete(object sender, CEventArgs<int> e)
		{
			var handler = AddonScanComplete;
			if (handler != null)
			{
				// Unlike the install and uninstall passthroughs, this forwards the game instance
				// as sender rather than the manager.
				handler(sender, e);
			}
		}

		/// <summary>
		/// Passthrough of <see cref="AddonGameInstance.AddonInstalled"/>
		/// </summary>
		/// <param name="sender">Sender of the event, the game instance.</param>
		/// <param name="e">Event args containing the addon instance that was installed.</param>
		private void InstanceAddonInstalled(object sender, CEventArgs<AddonInstance> e)
		{
			var handler = AddonInstalled;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Passthrough of <see cref="AddonGameInstance.AddonUninstalled"/>
		/// </summary>
		/// <param name="sender">Sender of the event, the game instance.</param>
		/// <param name="e">
		/// Event args containing the addon id that was uninstalled.  Has to be an ID instead
		/// because the addon will not exist when this is triggered.
		/// </param>
		private void InstanceAddonUninstalled(object sender, CEventArgs<int> e)
		{
			var handler = AddonUninstalled;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Called to check if it is necessary to update the addon database on initial load, helps prevent a background update.
		/// </summary>
		/// <param name="gameInstance">The game instance being intialized.</param>
		private void CheckIfInitialAddonCacheUpdateIsRequired(AddonGameInstance gameInstance)
		{
			var database = gameInstance.AddonDatabase;
			var lastRun = database.GetRemoteCacheTimestamp();
			// This is recomputed on each selection, so it reflects the cache of the most recently
			// initialized instance.
			IsInitialAddonCacheUpdateRequired = database.IsCacheExpired(lastRun);
		}

		/// <summary>
		/// Stored internally to prevent a background update when switching games, until after the initial load.
		/// </summary>
		private bool _IsInitialAddonCacheUpdateRequired;

		/// <summary>
		/// Gets a value indicating whether an initial addon database update is required on startup.
		/// </summary>
		public bool IsInitialAddonCacheUpdateRequired
		{
			get
			{
				return _IsInitialAddonCacheUpdateRequired;
			}
			set
			{
				SetField(ref _IsInitialAddonCacheUpdateRequired, value, "IsInitialAddonCacheUpdateRequired");
			}
		}

		/// <summary>
		/// Gets the <see cref="AddonGameInstance"/> list for all the games currently installed.
		/// </summary>
		/// <returns>The list of all the game instances.</returns>
		public AddonGameInstance[] CurrentGameInstances
		{
			get
			{
				// With no current selection, or a selection with no Game, this returns an empty
				// array rather than null.
				var game = CurrentGameInstance?.Game;
				if (game == null)
				{
					return new AddonGameInstance[0];
				}

				// Only enabled instances of the same game are returned; instances with no Game are
				// skipped before the ID comparison.
				return GameInstanceDatabase.Instance.EnabledGamesInstances
					.Where(g => g.Game != null && g.Game.ID == game.ID)
					.OfType<AddonGameInstance>()
					.ToArray();
			}
		}

		/// <summary>
		/// Gets the list of games with defined links, or implied links.
		/// </summary>
		public IEnumerable<Game> Games
		{
			get
			{
				return GameDatabase.Instance.Games.Where(g =>
					GameManager.Instance.IsGameDetected(g.ID) || GameInstanceDatabase.Instance.EnabledGamesInstances.Any(i => i.Game != null && i.Game.ID == g.ID));
			}
		}

        /// <summary>
        /// Gets the installed games instance associated with the given game.
        /// </summary>
        /// <param name="game">The given game to find.</param>
        /// <returns>The installed gameinstance.</returns>
        public AddonGameInstance GetGameInstance(Game game)
        {
            // Returns the first enabled match, or null when the game has no enabled instance; game
            // must not be null.
            return GameInstanceDatabase.Instance.EnabledGamesInstances.OfType<AddonGameInstance>()
                .FirstOrDefault(i => i.Game != null && i.Game.ID == game.ID);
        }

        /// <summary>
		/// Gets a value indicating whether any of the passed in addons are canidates for updating.
		/// </summary>
		/// <param name="addons">Addons to test</param>
		/// <returns>True if any of the addons are canidates for updates.</returns>
		public bool IsAddonUpdateAllowed(IEnumerable<AddonInstance> addons)
		{
			// Null input gives false; an empty sequence also gives false because Any needs at
			// least one match.
			return addons != null && addons.Any(a => a.IsAddonUpdateAllowed);
		}

		/// <summary>
		/// Gets a value indicating whether any of the passed in addons are canidates for being uninstalled.
		/// </summary>
		/// <param name="addons">Addons to test</param>
		/// <returns>True if any of the addons are canidates for uninstall.</returns>
		public bool IsAddonDeleteAllowed(IEnumerable<AddonInstance> addons)
		{
			// Unlike the update check, this requires every addon to qualify: an empty sequence
			// gives true, null gives false.
			return addons != null && addons.All(IsAddonDeleteAllowed);
		}

		/// <summary>
		/// Gets a value indicating whether this addon is a canidate for being uninstalled.
		/// </summary>
		/// <param name="addon">Addon to test</param>
		/// <returns>True if this addon is a canidate for uninstall.</returns>
		public bool IsAddonDeleteAllowed(AddonInstance addon)
		{
			return addon != null && !addon.IsInstalling;
		}

		/// <summary>
		/// Filters a browsable addon by the search text and category filter.
		/// </summary>
		/// <param name="addon">Addon to filter.</param>
		/// <param name="selectedCategory">Category to filter.</param>
		/// <param name="searchQueryArgs">Search text to filter.</param>
		/// <returns>True if this addon passes the filters.</returns>
		public static bool BrowsableAddonFilter(BrowsableAddon addon, Category selectedCategory, FilterSearchQueryArgs searchQueryArgs)
		{
			// A null addon passes the filter rather than being dropped.
			if (addon == null)
			{
				return true;
			}

			// A category Id of 0 means no category restriction.
			if (selectedCategory != null && selectedCategory.Id != 0)
			{
				// An addon with no category list is excluded by a category restriction.
				if (addon.Categories == null || addon.Categories.Select(c => c.Id).All(id => id != selectedCategory.Id))
				{
					return false;
				}
			}

			// The category restriction still applies when there is no search text.
			if (searchQueryArgs == null)
			{
				return true;
			}

			if (String.IsNullOrWhiteSpace(searchQueryArgs.SearchQueryString))
			{
				return true;
			}

			// SearchQueryString was lowered in the FilterSearchQueryArgs constructor, so it is
			// compared against the lowered fields; name matches anywhere, author only as a prefix.
			if (searchQueryArgs.FilterName &&
					addon.NameLowered != null &&
					addon.NameLowered != null &&
					addon.NameLowered.Contains(searchQueryArgs.SearchQueryString))
			{
				return true;
			}

			if (searchQueryArgs.FilterAuthor &&
					addon.PrimaryAuthorLowered != null &&
					addon.PrimaryAuthorLowered.StartsWith(searchQueryArgs.SearchQueryString))
			{
				return true;
			}

			// Category names are lowered on each call; a category with a null Name would throw
			// here.
			if (searchQueryArgs.FilterCategory && addon.Categories != null &&
					addon.Categories.Any(p => p.Name.ToLowerInvariant().Contains(searchQueryArgs.SearchQueryString)))
			{
				return true;
			}

			// Search text was given but no enabled field matched; with all three flags off, every
			// addon is rejected.
			return false;
		}

		/// <summary>
		/// Filters an installed addon by the search text.
		/// </summary>
		/// <param name="addon">Addon to filter.</param>
		/// <param name="searchQueryArgs">Search text to filter.</param>
		/// <returns>True if this addon passes the filters.</returns>
		public static bool InstalledAddonFilter(AddonInstance addon, FilterSearchQueryArgs searchQueryArgs)
		{
			// Unlike the browsable filter, there is no category step, so an empty search passes
			// everything.
			if (addon == null || searchQueryArgs == null || String.IsNullOrWhiteSpace(searchQueryArgs.SearchQueryString))
			{
				return true;
			}

			if (searchQueryArgs.FilterName &&
					addon.NameLowered != null &&
					addon.NameLowered != null &&
					addon.NameLowered.Contains(searchQueryArgs.SearchQueryString))
			{
				return true;
			}

			if (searchQueryArgs.FilterAuthor &&
					addon.PrimaryAuthorLowered != null &&
					addon.PrimaryAuthorLowered.StartsWith(searchQueryArgs.SearchQueryString))
			{
				return true;
			}

			if (searchQueryArgs.FilterCategory && addon.Categories != null &&
					addon.Categories.Any(p => p.Name.ToLowerInvariant().Contains(searchQueryArgs.SearchQueryString)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Poco class for holding args pertaining to addon filtering.
		/// </summary>
		public class FilterSearchQueryArgs
		{
			public FilterSearchQueryArgs(string searchQueryString, bool filterName, bool filterAuthor, bool filterCategory)
			{
				// The query is lowered once here so the filters can compare with Contains and
				// StartsWith against the lowered fields; a null string throws. Setting the
				// property later bypasses this lowering.
				SearchQueryString = searchQueryString.ToLowerInvariant();
				FilterName = filterName;
				FilterAuthor = filterAuthor;
				FilterCategory = filterCategory;
			}

			public bool FilterName
			{
				get;
				set;
			}

			public bool FilterAuthor
			{
				get;
				set;
			}

			public bool FilterCategory
			{
				get;
				set;
			}

			public string SearchQueryString
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Gets the long description for an addon from the backend.
		/// </summary>
		/// <param name="addonID">Addon id to query</param>
		/// <returns>The long description as a string.</returns>
		public string GetAddonDescription(int addonID)
		{
			var service = BaseServiceClient<Dratavo.Radium.Networking.AddOnServiceClient, IAddOnService, Dratavo.Radium.AddOnService.AddOnServiceClient>.Instance;
			// The first argument labels the call; the trailing 2 is passed to Call as given.
			return service.Call<string>(
				"GetAddOnDescription({0})".FormatWith(addonID),
				svc => svc.GetAddOnDescription(addonID),
				2);
		}

		/// <summary>
		/// Gets the change log for an addon from the backend.
		/// </summary>
		/// <param name="addonID">Addon id to query</param>
		/// <param name="latestFileID">Server file id for ignoring any change logs that are older than the current.</param>
		/// <returns>The change log as a string.</returns>
		public string GetAddonChangeLog(int addonID, int latestFileID)
		{
			var service = BaseServiceClient<Dratavo.Radium.Networking.AddOnServiceClient, IAddOnService, Dratavo.Radium.AddOnService.AddOnServiceClient>.Instance;
			return service.Call<string>(
				"GetChangeLog({0},{1})".FormatWith(addonID, latestFileID),
				svc => svc.GetChangeLog(addonID, latestFileID),
				2);
		}
	}
}
