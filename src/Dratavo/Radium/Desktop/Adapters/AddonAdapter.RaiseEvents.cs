/*
 * Raises the adapter's desktop-facing events and provides the game, folder and dialog helpers that
 * sit beside them. Most Raise methods build an event-args object and invoke the matching event
 * directly. Addon-instance changes and install-progress updates instead go into two batchers
 * created in the constructor, which hand collected arrays to ProcessAddonInstanceChanged and
 * ProcessAddonInstallTaskProgressChanged. Those two methods merge the queued items before raising
 * the events. Game-instance and addon-instance events both attach update counts from
 * GetAddonUpdateCountInfos, worked out at the moment the event is raised.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;

using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models;
using Dratavo.Radium.Desktop.Models.Addons;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;
using Dratavo.Radium.Desktop.Utility;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games;
using Dratavo.Radium.Plugins;
using Dratavo.Radium.Settings;

using Microsoft.Win32;

namespace Dratavo.Radium.Desktop.Adapters
{
	public partial class AddonAdapter : IAddonAdapter, IDesktopAdapter
	{
		public AddonAdapter()
		{
			// Keyed by an int game identifier; the concurrent dictionary allows access from
			// several threads at once.
			_gameInstanceScanStates = new ConcurrentDictionary<int, bool>();
			// Addon-instance changes are queued here rather than raised at once, so a burst of
			// changes arrives at ProcessAddonInstanceChanged as one array and is merged into fewer
			// events.
			_addonInstanceEventBatcher = new EventBatcher<AddonInstancesChangedEventArgs>(TimeSpan.FromMilliseconds(50), ProcessAddonInstanceChanged, int.MaxValue);
			// Install-progress items are batched the same way, so
			// ProcessAddonInstallTaskProgressChanged can drop every update for an addon except its
			// latest.
			_installTaskProgressEventBatcher = new EventBatcher<AddonInstallTaskProgressChangedItem>(TimeSpan.FromMilliseconds(50), ProcessAddonInstallTaskProgressChanged, int.MaxValue);
			// Subscribes to a static event on the generic GameInstance type, so this adapter
			// learns when instances finish loading without holding a reference to the loader.
			GameInstance<AddonGameInstance, AddonInstance>.InstancesLoaded += GameInstance_InstancesLoaded;
		}

		private void GameInstance_InstancesLoaded(object sender, EventArgs e)
		{
			// Reports every loaded instance as added, with reason Initialized, through the params
			// overload.
			RaiseGameInstancesChanged(GameInstancesChangedReason.Initialized, GameInstance<AddonGameInstance, AddonInstance>.GetAllInstances().ToGameInstanceInfos());
		}

		#region IDesktopAdapter Methods

		public void RaiseFolderRepairCompleted(Guid gameInstanceID)
		{
			FolderRepairCompleted?.Invoke(this, new FolderRepairCompletedEventArgs(gameInstanceID));
		}

		public void RaiseGamesChanged(GamesChangedReason reason)
		{
			GamesChanged?.Invoke(this, new GamesChangedEventArgs(reason));
		}

		public void RaiseGameInstancesChanged(GameInstancesChangedReason reason, GameInstanceInfo[] addedOrUpdatedInstances, Guid[] removedInstanceGuids)
		{
			// Null and empty arrays count the same, so callers may pass either.
			bool hasAddedOrUpdatedInstances = addedOrUpdatedInstances != null && addedOrUpdatedInstances.Any();
			bool hasRemovedInstanceGuids = removedInstanceGuids != null && removedInstanceGuids.Any();
			// With nothing added, updated or removed, no event is raised and the update counts are
			// not computed.
			if (!hasAddedOrUpdatedInstances && !hasRemovedInstanceGuids)
			{
				return;
			}

			// Update counts are computed at raise time, so subscribers receive current totals with
			// each change.
			AddonUpdateCountInfo[] addonUpdateCountInfos = GetAddonUpdateCountInfos();

			GameInstancesChanged?.Invoke(this, new GameInstancesChangedEventArgs(reason, addedOrUpdatedInstances, removedInstanceGuids, addonUpdateCountInfos));
		}

		public void RaiseGameInstancesChanged(GameInstancesChangedReason reason, params GameInstanceInfo[] addedOrUpdatedInstances)
		{
			// A call that passes no instances yields an empty params array, which the main
			// overload ignores.
			RaiseGameInstancesChanged(reason, addedOrUpdatedInstances, null);
		}

		public void RaiseGameInstancesChanged(GameInstancesChangedReason reason, params Guid[] removedInstanceGuids)
		{
			RaiseGameInstancesChanged(reason, null, removedInstanceGuids);
		}

		public void RaiseAddonInstancesChanged(AddonInstancesChangedReason reason, Guid gameInstanceID, AddonInstanceInfo[] addedOrUpdatedAddonInstances, params int[] removedAddonIDs)
		{
			// Null inputs become empty arrays, so the merge in ProcessAddonInstanceChanged can
			// SelectMany over them without null checks. Update counts are left null here and
			// filled in when the batch is processed.
			var evt = new AddonInstancesChangedEventArgs(reason, gameInstanceID, addedOrUpdatedAddonInstances?.Where(a => !a.Name.Contains("repentance", StringComparison.InvariantCultureIgnoreCase))?.ToArray() ?? new AddonInstanceInfo[0], removedAddonIDs ?? new int[0], null);
			_addonInstanceEventBatcher.Enqueue(evt);
		}

		public void RaiseAddonInstancesChanged(AddonInstancesChangedReason reason, Guid gameInstanceID, params AddonInstanceInfo[] addedOrUpdatedAddonInstances)
		{
			RaiseAddonInstancesChanged(reason, gameInstanceID, addedOrUpdatedAddonInstances, null);
		}

		public void RaiseMigrateAddonSettings()
		{
			var evt = new MigrateAddonSettingsEventArgs(GetMigrationSettings());
			MigrateAddonSettings?.Invoke(this, evt);
		}

		public void RaiseAddonInstancesChanged(AddonInstancesChangedReason reason, Guid gameInstanceID, params int[] removedAddonIDs)
		{
			RaiseAddonInstancesChanged(reason, gameInstanceID, null, removedAddonIDs);
		}

		public void RaiseInstallQueueIsAvailableChanged(bool isAvailable)
		{
			InstallQueueIsAvailableChanged?.Invoke(this, new InstallQueueIsAvailableChangedEventArgs(isAvailable));
		}

		public void RaiseGameInstanceIsScanningChanged(Guid gameInstanceID, bool isScanning)
		{
			GameInstanceIsScanningChanged?.Invoke(this, new GameInstanceIsScanningChangedEventArgs(gameInstanceID, isScanning));
		}

		public void RaiseGameInstanceScanCompleted(GameInstanceScanCompletedReason reason, Guid gameInstanceID)
		{
			if (GameInstanceScanCompleted != null)
			{
				// Loads the addon instances only when a handler is attached, which avoids the
				// lookup when nobody is listening.
				var addonInstances = GetAddonInstances(gameInstanceID, -1);
				GameInstanceScanCompleted(this, new GameInstanceScanCompletedEventArgs(reason, gameInstanceID, -1, addonInstances));
			}
		}

		public void RaiseGameDetectionComplete()
		{
			// The Dratavo.Minuet plugin is enabled automatically only when at least one enabled
			// addon game instance exists, the plugin is off, and the user has not overridden it. A
			// user override always wins.
			if (GameInstanceDatabase.Instance.EnabledGamesInstances.OfType<AddonGameInstance>().Any() && !BaseSingleton<PluginManager>.Instance.IsPluginEnabled("Dratavo.Minuet") && !BaseSingleton<PluginManager>.Instance.IsPluginUserOverriden("Dratavo.Minuet"))
			{
				// Fires once detection ends, after any game instance has been added, so the plugin
				// check sees the final instance list.
				BaseSingleton<PluginManager>.Instance.EnablePlugin("Dratavo.Minuet", true, false);
			}

			if (GameDetectionComplete != null)
			{
				var gameInstances = GetGameInstances(-1);
				GameDetectionComplete(this, EventArgs.Empty);
			}
		}

		public void RaiseGameDetectionProgressChanged(string currentDrive, int currentDriveNumber, int currentDriveCount, int currentProgress, string currentFolder, string currentSubfolder)
		{
			GameDetectionProgressChanged?.Invoke(this, new GameDetectionProgressChangedEventArgs(currentDrive, currentDriveNumber, currentDriveCount, currentProgress, currentFolder, currentSubfolder));
		}

		public void RaiseAddonsDatabaseProgressChanged(InstallTaskProgressReason reason, int gameID, InstallTokenInfo token)
		{
			AddonsDatabaseProgressChanged?.Invoke(this, new AddonDatabaseProgressChangedEventArgs(reason, gameID, token));
		}

		public void RaiseAddonDatabaseLoadCompleted(AddonDatabaseLoadCompletedEventReason reason, int gameID)
		{
			AddonDatabaseLoadCompleted?.Invoke(this, new AddonDatabaseLoadCompletedEventArgs(reason, gameID));
		}

		public void RaiseAddonInstallTaskProgressChanged(InstallTaskProgressReason reason, int addonID, Guid? gameInstanceID, InstallManagement.InstallToken token)
		{
			var item = new AddonInstallTaskProgressChangedItem(reason, addonID, gameInstanceID, token.ToInstallTokenInfo());
			_installTaskProgressEventBatcher.Enqueue(item);
		}

		public void RaiseAddonInstallTaskLicenseAgreement(int gameID, int addonID, string msg)
		{
			if (AddonInstallTaskLicenseAgreement != null)
			{
				var evt = new AddonInstallTaskLicenseAgreementEventArgs(gameID, addonID, msg);
				AddonInstallTaskLicenseAgreement(this, evt);
			}
		}

		public void RaiseAddonInstallTaskUserMessage(int gameID, int addonID, string msg)
		{
			if (AddonInstallTaskUserMessage != null)
			{
				var evt = new AddonInstallTaskUserMessageEventArgs(gameID, addonID, msg);
				AddonInstallTaskUserMessage(this, evt);
			}
		}

		public void RaiseAddonInstallTaskPromptChoice(int gameID, int addonID, string title, System.Collections.Generic.List<InstallManagement.Cmod2.Scripting.PromptChoiceItem> items)
		{
			if (AddonInstallTaskPromptChoice != null)
			{
				var evt = new AddonInstallTaskPromptChoiceEventArgs(gameID, addonID, title, items);
				AddonInstallTaskPromptChoice(this, evt);
			}
		}

		public void RaiseAddonMigrationComplete(AddonMigrationCompleteStatus status, AddonMigrationGameInstanceInfo[] gameInstances)
		{
			AddonMigrationComplete?.Invoke(this, new AddonMigrationCompleteEventArgs(status, gameInstances));
		}

		public void ProcessAddonInstanceChanged(AddonInstancesChangedEventArgs[] changes)
		{
			// Skipping an empty batch means no update counts are computed and no event is raised.
			if (!changes.Any())
			{
				return;
			}

			// Changes are grouped by reason and game instance, and each group's lists are
			// concatenated. For example, Updated/G1 with [a], Updated/G1 with [b] and Removed/G1
			// with ids [5] become two events: Updated/G1 with [a, b] and Removed/G1 with [5].
			// Duplicates inside a group are kept.
			var evts = changes.GroupBy(a => new { a.Reason, a.GameInstanceID }).Select(a => new { a.Key.Reason, a.Key.GameInstanceID, AddedOrUpdatedAddonInstances = a.SelectMany(b => b.AddedOrUpdatedAddonInstances).ToArray(), RemovedAddonIDs = a.SelectMany(b => b.RemovedAddonIDs).ToArray() });
			foreach (var evt in evts)
			{
				// Each merged event gets freshly computed update counts, so every event in a batch
				// triggers one GetAddonUpdateCountInfos call.
				var evtNew = new AddonInstancesChangedEventArgs(evt.Reason, evt.GameInstanceID, evt.AddedOrUpdatedAddonInstances, evt.RemovedAddonIDs, GetAddonUpdateCountInfos());
				AddonInstancesChanged?.Invoke(this, evtNew);
			}
		}

		public void ProcessAddonInstallTaskProgressChanged(AddonInstallTaskProgressChangedItem[] changes)
		{
			if (!changes.Any())
			{
				return;
			}

			// Only the last item per addon ID is kept, relying on the batch array being in queue
			// order. For example, addon 7 at 10% then 40% and addon 9 at 5% yields two items: 7 at
			// 40% and 9 at 5%.
			var changedIDs = changes.GroupBy(i => i.AddonID).Select(i => i.Last()).ToArray();
			var evt = new AddonInstallTaskProgressChangedEventArgs(changedIDs);
			AddonInstallTaskProgressChanged?.Invoke(this, evt);
		}

		public void RaiseAddonSyncManagerIsBusyChanged(bool isBusy)
		{
			AddonSyncManagerIsBusyChanged?.Invoke(this, new AddonSyncManagerIsBusyChangedEventArgs(isBusy));
		}

		public void OpenFolder(string path)
		{
			// A path that does not exist as a directory is silently ignored, and nothing is
			// started.
			if (!Directory.Exists(path))
			{
				return;
			}

			// Passing a directory path to Process.Start relies on the shell opening it in the
			// default file browser.
			System.Diagnostics.Process.Start(path);
		}

		public string BrowseForFolder(string initialPath)
		{
			return BrowseForFile(initialPath, null, null, null, null);
		}

		public string BrowseForFile(string initialPath, string filename, string defaultExtension, string[] extensionPipeDescriptionPairs, string title)
		{
			var dialog = new OpenFileDialog()
			{
				AddExtension = true,
				CheckFileExists = true,
				CheckPathExists = true,
				ValidateNames = true,
				DefaultExt = defaultExtension.Nullify(),
				InitialDirectory = Laguna.Config(a => a.Lantern.LastViewedDirectory),
				Filter = String.Join("|", extensionPipeDescriptionPairs ?? new string[0]),
				Multiselect = false,
				DereferenceLinks = true,
				Title = title.Nullify(),
				FileName = filename.Nullify(),
			};

			var result = dialog.ShowDialog();
			// ShowDialog returns a nullable bool; both null and false mean the user cancelled,
			// which the method reports as null.
			if (result == null || !result.Value)
			{
				return null;
			}
			return dialog.FileName;
		}

		public AddonSettings GetMigrationSettings()
		{
			Logger.Info("Returning Minuet settings in the Lagna model format.");
			// Copies the Minuet settings singleton into the Laguna settings model. Only the
			// General section is filled in, so other sections are left at their defaults.
			var minuetSettings = BaseSettings<Dratavo.Radium.Addons.AddonSettings>.Instance;
			return new AddonSettings()
			{
				General = new GeneralAddonSettings()
				{
					CompactAddonMode = minuetSettings.IsCompactModeEnabled,
					SimultaneousDownloads = minuetSettings.MaxSimultaneousDownloads,
					UpdateFrequency = minuetSettings.UpdateFrequencySeconds,
					WowDBSyncEnabled = minuetSettings.WowdbSyncEnabled,
				},
			};
		}

		public GameInfo GetGame(int id)
		{
			var game = GameDatabase.Instance.GetGameByID(id);
			// The result of GetGameByID goes straight to ToGameInfo with no null check, so an
			// unknown ID's behavior depends on that extension.
			return game.ToGameInfo();
		}

		/// <summary>
		/// Gets all games in game database.
		/// </summary>
		public GameInfo[] GetGames()
		{
			// Only games whose core state is Active are returned, not the whole database.
			var games = GameDatabase.Instance.Games.Where(a => a.CoreState == AddOns.GameCoreState.Active);
			return games.ToGameInfos();
		}

		/// <summary>
		/// Method for getting all games in our game database that has at least 1 game instance.
		/// </summary>
		public GameInfo[] GetGamesWithAGameInstance()
		{
			// Matches each instance's ID against game IDs and removes duplicates, so a game with
			// three instances appears once. Instances whose ID has no game in the database are
			// dropped.
			return GameInstanceDatabase.Instance.GetAll().Where(gi => GameDatabase.Instance.Games.Any(g => g.ID == gi.ID)).DistinctBy(g => g.ID).Select(g => GameDatabase.Instance.GetGameByID(g.ID)).ToGameInfos();
		}

		/// <summary>
		/// Method for calling the game detection for addons.
		/// </summary>
		public void DetectGames(string[] volumes)
		{
			// With no volumes given, detection is started with null instead of a drive list.
			if (volumes == null || volumes.IsEmpty())
			{
				GameManager.Instance.DetectGamesAsync(null);
				return;
			}

			var storageDrives = new System.Collections.Generic.List<StorageDrive>();
			// Each volume string becomes a selected StorageDrive. DriveInfo throws
			// ArgumentException for a name it cannot read as a drive, and that exception escapes
			// this method before any scan starts.
			foreach (var v in volumes)
			{
				var sd = new StorageDrive()
				{
					Drive = new DriveInfo(v),
					IsSelected = true
				};
				// The name is copied from DriveInfo.Name, the normalized root, and not from the
				// string the caller passed.
				sd.Name = sd.Drive.Name;
				storageDrives.Add(sd);
			}

			GameManager.Instance.DetectGamesAsync(storageDrives);
		}

		public void StopGameDetection()
		{
			GameManager.Instance.StopScan();
		}

		#endregion
	}
}
