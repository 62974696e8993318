/*
 * Adapts game-instance and addon-catalog operations for the desktop layer by looking objects up in
 * singleton databases (game instances, games, categories, addon databases) and converting them
 * into info objects. Most methods take a game-instance Guid, fetch the instance, and return a
 * default (null, false, -1 or an empty object) when it is not found. The preference setters write
 * the value, persist it with SaveToDisk, and then raise an addon-instances-changed event carrying
 * a fresh snapshot of every installed addon. The catalog methods filter an addon database's items
 * by section and game version, and GetFeaturedAddons builds its three lists on top of GetAddons.
 */
using Dratavo.AddOns;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Addons;
using Dratavo.Radium.Desktop.Utility;
using Dratavo.Radium.Enumerations;
using Dratavo.Radium.Games;
using Dratavo.Radium.Plugins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Dratavo.Radium.Desktop.Adapters
{
    public partial class AddonAdapter : IAddonAdapter, IDesktopAdapter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddGameFromPathResult AddGameFromPath(string path)
        {
			AddGameInstanceResult result = BaseSingleton<GameManager>.Instance.AddGameFromFilePath(path);
			var status = result?.Status;
			// -1 stands for "no game" when the add produced no result or no instance, so callers
			// can tell this case apart from a real game type ID.
			int gameID = result?.Instance?.GameTypeID ?? -1;

			// The plugin is enabled only after a successful add and only if it is not already on,
			// so repeated adds raise RaiseHasAddonPluginEnabled at most once while the plugin
			// stays enabled.
			if (status == EAddGameInstanceStatus.Successful && !BaseSingleton<PluginManager>.Instance.IsPluginEnabled("NoboxAddon"))
			{
				BaseSingleton<PluginManager>.Instance.EnablePlugin("NoboxAddon", true);
				RaiseHasAddonPluginEnabled();
			}

			return new AddGameFromPathResult
			{
				Status = status,
				GameID = gameID
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public AddonCategoryInfo[] GetCategories(int gameID) => CategoryDatabase.Instance.GetCategoriesForGameID(gameID)
			.ToAddonCategoryInfos();

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool RepairFileAssociations()
		{
			// Blocks the calling thread until the asynchronous registry-key replacement finishes;
			// any outcome other than Successful is reported as false.
			var result = FileRegistrationUtility.ReplaceRegistryKeysAsync().Result;

			return result == FileAssociationResult.Successful;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RepairFolderPermissions(Guid gameInstanceID)
		{
			var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);

			if (instance == null)
			{
				return;
			}

			instance.RepairFolderPermissions();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public GameInstanceInfo[] GetGameInstances(int gameID = -1)
		{
			// -1 is the "all games" value, so the default returns every instance, and any other
			// value keeps only instances whose GameTypeID equals it.
			if (gameID == -1)
			{
				return GameInstanceDatabase.Instance.GetAll()
					.ToGameInstanceInfos();
			}
			else
			{
				return GameInstanceDatabase.Instance.GetAll()
					.Where(g => g.GameTypeID == gameID)
					.ToGameInstanceInfos();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public GameInstanceDetailInfo GetGameInstanceDetail(Guid gameInstanceID)
		{
			var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);

			if (instance == null)
			{
				return null;
			}

			var game = GameDatabase.Instance.GetGameByID(instance.Game.ID);
			// Categories are fetched only when the instance's game ID is found in GameDatabase;
			// otherwise the detail is built with null categories.
			var categories = game != null ? CategoryDatabase.Instance.GetCategoriesForGameID(instance.Game.ID) : null;
			return new GameInstanceDetailInfo(instance, categories);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool LaunchGameInstance(Guid gameInstanceID)
		{
			var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);

			// A missing instance and an instance whose GameTypeID is 432 are both refused with
			// false, so LaunchGame runs only for other game types.
			if (instance == null || instance.GameTypeID == 432)
			{
				return false;
			}

			return instance.LaunchGame();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int GetGameID(Guid gameInstanceID)
		{
			var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
			var game = instance?.Game;
			// Returns -1 when either the instance or its Game is missing.
			return game?.ID ?? -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool GetGameInstanceIsScanning(Guid gameInstanceID)
		{
			var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);

			if (instance == null)
			{
				return false;
			}

			return instance.IsScanning;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DefaultSettingDifferences GetAddonSettingDifferences(Guid gameInstanceID)
		{
			var instance = AddonGameInstance.GetByID(gameInstanceID);

			if (instance == null)
			{
				// An unknown instance gives an object with default counts rather than null.
				return new DefaultSettingDifferences();
			}

			// Each count is the number of installed addons whose own preference differs from the
			// instance default; for example, with 5 addons of which 2 have auto-update set
			// opposite to the instance, AutoUpdateCount is 2.
			return new DefaultSettingDifferences
			{
				AutoUpdateCount = instance.InstalledAddons.Count(a => a.PreferenceAutoInstallUpdates != instance.PreferenceAutoInstallUpdates),
				InstallSeparatelyCount = instance.InstalledAddons.Count(a => a.PreferenceAlternateFile != instance.PreferenceAlternateFile),
				ReleaseTypeCount = instance.InstalledAddons.Count(a => a.PreferenceReleaseType != instance.PreferenceReleaseType)
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateGameInstanceName(Guid gameInstanceID, string name)
		{
			var instance = AddonGameInstance.GetByID(gameInstanceID);
			if (instance == null)
			{
				return;
			}

			// Name, install path and enabled flag are saved to disk, but unlike the preference
			// setters below they raise no change event.
			instance.Name = name;
			instance.SaveToDisk();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateGameInstanceInstallPath(Guid gameInstanceID, string folderPath)
		{
			var instance = AddonGameInstance.GetByID(gameInstanceID);
			if (instance == null)
			{
				return;
			}

			instance.InstallPath = folderPath;
			instance.SaveToDisk();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateGameInstanceIsEnabled(Guid gameInstanceID, bool isEnabled)
		{
			var instance = AddonGameInstance.GetByID(gameInstanceID);
			if (instance == null)
			{
				return;
			}

			instance.IsEnabled = isEnabled;
			instance.SaveToDisk();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateGameInstancePreferredReleaseType(Guid gameInstanceID, Dratavo.AddOns.FileType preferredReleaseType)
		{
			var instance = AddonGameInstance.GetByID(gameInstanceID);
			if (instance == null)
			{
				return;
			}

			instance.PreferenceReleaseType = preferredReleaseType;
			instance.SaveToDisk();

			// The event carries every installed addon converted after the save, so listeners can
			// refresh all rows of the instance at once.
			RaiseAddonInstancesChanged(
				AddonInstancesChangedReason.DefaultPreferencePreferenceReleaseTypeChanged,
				instance.Guid,
				instance.InstalledAddons.Select(a => a.ToAddonInstanceInfo()).ToArray());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateGameInstancePreferenceAlternateFile(Guid gameInstanceID, bool shouldInstallSeparately)
		{
			var instance = AddonGameInstance.GetByID(gameInstanceID);
			if (instance == null)
			{
				return;
			}

			instance.PreferenceAlternateFile = shouldInstallSeparately;
			instance.SaveToDisk();

			RaiseAddonInstancesChanged(
				AddonInstancesChangedReason.DefaultPreferencePreferenceAlternateFileChanged,
				instance.Guid,
				instance.InstalledAddons.Select(a => a.ToAddonInstanceInfo()).ToArray());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateGameInstancePreferenceQuickDeleteLibraries(Guid gameInstanceID, bool shouldDeleteLibraries)
		{
			var instance = AddonGameInstance.GetByID(gameInstanceID);

			if (instance == null)
			{
				return;
			}

			instance.PreferenceQuickDeleteLibraries = shouldDeleteLibraries;
			instance.SaveToDisk();

			RaiseAddonInstancesChanged(
				AddonInstancesChangedReason.DefaultPreferenceQuickDeleteLibrariesChanged,
				instance.Guid,
				instance.InstalledAddons.Select(a => a.ToAddonInstanceInfo()).ToArray());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateGameInstancePreferenceDeleteSavedVariables(Guid gameInstanceID, bool shouldDeleteSavedVariables)
		{
			// From here on, instances are looked up through GameInstanceDatabase rather than
			// AddonGameInstance.GetByID, as the earlier setters do.
			var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);

			if (instance == null)
			{
				return;
			}

			instance.PreferenceDeleteSavedVariables = shouldDeleteSavedVariables;
			instance.SaveToDisk();

			RaiseAddonInstancesChanged(
				AddonInstancesChangedReason.DefaultPreferenceDeleteSavedVariablesChanged,
				instance.Guid,
				instance.InstalledAddons.Select(a => a.ToAddonInstanceInfo()).ToArray());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateGameInstancePreferenceProcessFileCommands(Guid gameInstanceID, bool shouldProcessFileCommands)
		{
			var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);

			if (instance == null)
			{
				return;
			}

			instance.PreferenceProcessFileCommands = shouldProcessFileCommands;
			instance.SaveToDisk();

			RaiseAddonInstancesChanged(
				AddonInstancesChangedReason.DefaultPreferenceProcessFileCommandsChanged,
				instance.Guid,
				instance.InstalledAddons.Select(a => a.ToAddonInstanceInfo()).ToArray());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateGameInstancePreferenceAutoInstallUpdates(Guid gameInstanceID, bool shouldAutoInstallUpdates)
		{
			var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);

			if (instance == null)
			{
				return;
			}

			instance.PreferenceAutoInstallUpdates = shouldAutoInstallUpdates;
			instance.SaveToDisk();

			RaiseAddonInstancesChanged(
				AddonInstancesChangedReason.DefaultPreferenceAutoInstallUpdatesChanged,
				instance.Guid,
				instance.InstalledAddons.Select(a => a.ToAddonInstanceInfo()).ToArray());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ResetChildSettingsPreferredReleaseType(Guid gameInstanceID)
		{
			var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);

			if (instance == null)
			{
				return;
			}

			// Every addon's own preference is reset first and the instance is saved once
			// afterwards, so the disk write and the event reflect all resets together.
			foreach (var addon in instance.InstalledAddons)
			{
				addon.ResetPreferenceReleaseType();
			}

			instance.SaveToDisk();

			RaiseAddonInstancesChanged(
				AddonInstancesChangedReason.UpdatePreferenceReleaseType,
				instance.Guid,
				instance.InstalledAddons.Select(a => a.ToAddonInstanceInfo()).ToArray());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ResetChildSettingsPreferenceAlternateFile(Guid gameInstanceID)
		{
			var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);

			if (instance == null)
			{
				return;
			}

			foreach (var addon in instance.InstalledAddons)
			{
				addon.ResetPreferenceAlternateFile();
			}

			instance.SaveToDisk();

			RaiseAddonInstancesChanged(
				AddonInstancesChangedReason.UpdatePreferenceAlternateFile,
				instance.Guid,
				instance.InstalledAddons.Select(a => a.ToAddonInstanceInfo()).ToArray());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ResetChildSettingsPreferenceAutoInstallUpdates(Guid gameInstanceID)
		{
			var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);

			if (instance == null)
			{
				return;
			}

			foreach (var addon in instance.InstalledAddons)
			{
				addon.ResetPreferenceAutoInstallUpdates();
			}

			instance.SaveToDisk();

			RaiseAddonInstancesChanged(
				AddonInstancesChangedReason.UpdatePreferenceAutoInstallUpdates,
				instance.Guid,
				instance.InstalledAddons.Select(a => a.ToAddonInstanceInfo()).ToArray());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshAddons(int gameID, bool force)
		{
			var database = AddonDatabaseManager.Instance.GetByGameID(gameID);
			if (database == null)
			{
				return;
			}

			// The force flag is logged before the refresh; the two further arguments to
			// UpdateCache are always false here.
			Logger.Info("Refreshing Addon Database (Forced? {0}) :".FormatWith(force), null);
			database.UpdateCache(force, false, false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public AddonInfo[] GetAddons(int gameID, int sectionID = -1, string gameVersion = null)
		{
			var database = AddonDatabaseManager.Instance.GetByGameID(gameID);
			var items = database?.Items;
			// -1 means "every section"; any other value keeps only addons whose primary category
			// section matches. A missing database yields null.
			var toReturn = sectionID == -1
				? items?.ToAddonInfos()
				: items?.Where(a => a.PrimaryCategorySectionID == sectionID)
					.ToAddonInfos();
			if (gameVersion == null)
			{
				return toReturn;
			}

			// Version matching is exact string equality, and addons whose GameVersions is null are
			// dropped, because the comparison with true fails for them.
			return toReturn?.Where	(a => a.GameVersions?.Any(v => v == gameVersion) == true)
				.ToArray();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public FeaturedAddonInfo GetFeaturedAddons(
			Guid gameInstanceID,
			bool excludeInstalled,
			int sectionID = -1,
			int numFeatured = 6,
			int numPopular = 6,
			int numRecentlyUpdated = 12)
		{
			var instance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
			if (instance == null || instance.Game == null)
			{
				// With no instance or no game, three empty arrays are returned instead of null.
				return new FeaturedAddonInfo(
					new AddonInfo[0],
					new AddonInfo[0],
					new AddonInfo[0]);
			}

			// Entries whose primary author name equals a fixed test-author string are removed
			// before any list is built.
			var addons = GetAddons(instance.Game.ID, sectionID).Where(_ => _.primaryAuthorName != "Northwind TEST").ToArray();
			// Featured addons are sorted by ascending PopularityScore and taken before the
			// excludeInstalled filter runs, so this list can still contain installed addons.
			var featured = addons.Where(_ => _.IsFeatured)
				.OrderBy(a => a.PopularityScore)
				.Take(numFeatured)
				.ToAddonInfos();
			if (excludeInstalled)
			{
				// Installed addon IDs go into a HashSet so each catalog entry is checked in
				// constant time.
				var addonInstanceIDs = new HashSet<int>(instance.InstalledAddons.Select(ia => ia.AddOnID));
				addons = addons
					.Where(a => !addonInstanceIDs.Contains(a.ID))
					.ToArray();
			}

			var popular = addons.OrderBy(a => a.PopularityScore)
				.Take(numPopular)
				.ToAddonInfos();
			// DateTime.MinValue marks an addon with no modification date; such addons are skipped
			// before sorting newest first.
			var recent = addons.Where(a => a.LastDateModified != DateTime.MinValue)
				.OrderByDescending(a => a.LastDateModified)
				.Take(numRecentlyUpdated)
				.ToAddonInfos();

			// When no addon is flagged as featured, the popular list fills the featured slot as
			// well.
			return new FeaturedAddonInfo(featured.Length > 0 ? featured : popular, popular, recent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public AddonInfo GetAddon(
			int gameID,
			int addonID)
		{
			var database = AddonDatabaseManager.Instance.GetByGameID(gameID);
			if (database == null)
			{
				return null;
			}

			// A missing database or an unknown addon ID both give null.
			var addon = database.GetAddOnById(addonID);
			if (addon == null)
			{
				return null;
			}

			return addon.ToAddonInfo();
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetAddonDescription(int addonID) => TaskEx
			.TryRun(() =>
			{
				// The remote call is made only when an AddonDataCache endpoint is configured;
				// otherwise an error is logged and null is returned.
				if (BaseSingleton<ApplicationEnvironment>.Instance.APIEndpoints.ContainsKey(EServiceType.AddonDataCache))
				{
					// A new service client is built on every call from the configured endpoint
					// URL.
					var client = new Dratavo.ServiceClients.ServiceClient<AddOnDataCacheService.IClientAPI>(BaseSingleton<ApplicationEnvironment>.Instance.APIEndpoints[EServiceType.AddonDataCache].URL);

					return client.Service.GetAddOnById(addonID).AddOn.Description;
				}
				else
				{
					Logger.Error("AddonDataCache service not available.");
					return null;
				}
			}, (string)null, null).Result;
	}
}
