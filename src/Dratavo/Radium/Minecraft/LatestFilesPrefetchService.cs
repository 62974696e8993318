/*
 * For every Minecraft game instance, queues one exclusive task that refreshes the instance's addon
 * records, gathers the latest-file IDs recorded for the instance's exact game version, fetches
 * those files from the addon service and merges them into each matching installed addon's file
 * dictionary. It then checks the instance's addon disabled state. Within each task, prefetching
 * always finishes before that check, so the check sees the refreshed files.
 */
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Domain;
using Dratavo.Domain.Games;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.ServiceClient;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Mods;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Radium.Minecraft
{
	class LatestFilesPrefetchService : ILatestFilesPrefetchService
	{
		private readonly ILogger _logger;
		private readonly IExclusiveTaskScheduler _exclusiveTaskScheduler;
		private readonly IGameInstanceRepository _gameInstanceRepository;
		private readonly IInstalledModRepository _installedModRepository;
		private readonly IAddonServiceClient _addonServiceClient;

		public LatestFilesPrefetchService(ILogger logger, IExclusiveTaskScheduler exclusiveTaskScheduler,
			IGameInstanceRepository gameInstanceRepository,
			IInstalledModRepository installedModRepository,
			IAddonServiceClient addonServiceClient)
		{
			_logger = logger;
			_exclusiveTaskScheduler = exclusiveTaskScheduler;
			_gameInstanceRepository = gameInstanceRepository;
			_installedModRepository = installedModRepository;
			_addonServiceClient = addonServiceClient;
		}

		public void Run()
		{
			foreach (IGameInstance gameInstance in _gameInstanceRepository.GetByGameId(GameId.Minecraft))
			{
				// Each instance gets its own scheduled task, and both steps run inside it in this
				// order.
				_exclusiveTaskScheduler.Run(() =>
				{
					PreFetchLatestFiles(gameInstance);
					SafeValidateInstalledAddonsDisabledState(gameInstance);
				});
			}
		}

		void PreFetchLatestFiles(IGameInstance gameInstance)
		{
			_logger.Info("Pre-Fetching latest files for instance: " + gameInstance.Name);

			PreFetchModpackAddons(gameInstance);

			var projectFileIDs = new List<int>();
			foreach (var addon in gameInstance.InstalledAddons)
			{
				// The result is null when the addon has no ParentAddon, and holds only entries
				// whose GameVersion equals the instance's, highest file ID first.
				GameVersionLatestFile[] latestFilesForGameVersion = addon.ParentAddon?.GameVersionLatestFiles.Where(gv => gv.GameVersion == gameInstance.GameVersion).OrderByDescending(gv => gv.ProjectFileId).ToArray();
				if (latestFilesForGameVersion != null && !latestFilesForGameVersion.IsEmpty())
				{
					var projectFileIds = latestFilesForGameVersion.Select(f => f.ProjectFileId);
					projectFileIDs.AddRange(projectFileIds);
				}
			}

			// When no IDs were gathered the service is not called and files stays null, which
			// takes the warning path below.
			Dictionary<int, List<AddonFile>> files = projectFileIDs.IsEmpty() ? null : _addonServiceClient.GetAddonFiles(projectFileIDs).Response;
			if (files == null || files.IsEmpty())
			{
				Logger.Warn("No latest files found for instance");
				return;
			}

			foreach (int id in files.Keys)
			{
				// Response keys are matched against installed addon IDs, and keys with no matching
				// installed addon are skipped.
				AddonInstance installedAddon = gameInstance.InstalledAddons.FirstOrDefault(a => a.ID == id);

				if (installedAddon != null)
				{
					foreach (AddonFile file in files[id])
					{
						// The dictionary is created on first use so that files can be added to an
						// addon that had none.
						if (installedAddon.ParentAddon.Files == null)
						{
							installedAddon.ParentAddon.Files = new Dictionary<int, AddonFile>();
						}
						// A file whose Id is already present is kept as it is, so running this
						// again neither throws on Add nor replaces it.
						if (!installedAddon.ParentAddon.Files.ContainsKey(file.Id))
						{
							installedAddon.ParentAddon.Files.Add(file.Id, file);
						}
					}
					// This runs after the merge so the latest-file choice can use the newly added
					// files.
					installedAddon.RefreshLatestFile();
				}
			}
		}

		void PreFetchModpackAddons(IGameInstance gameInstance)
		{
			// The set removes duplicates, so a modpack ID that is already among the installed
			// addons is sent only once.
			var gameInstanceAddonIds = new HashSet<int>(gameInstance.InstalledAddonIDs);

			var minecraftInstance = gameInstance as MinecraftGameInstance;
			// A ModpackProjectID of 0 means no modpack, so nothing is added.
			if (minecraftInstance != null && minecraftInstance.ModpackProjectID != 0)
			{
				gameInstanceAddonIds.Add(minecraftInstance.ModpackProjectID);
			}

			_installedModRepository.UpdateAddons(gameInstanceAddonIds.ToArray());
		}

		void SafeValidateInstalledAddonsDisabledState(IGameInstance gameInstance)
		{
			MinecraftGameInstance instance = gameInstance as MinecraftGameInstance;
			// Instances that are not Minecraft instances have no check to run.
			if (instance == null)
			{
				return;
			}
			// A failure is logged and swallowed so that it doesn't escape the scheduled task.
			try
			{
				instance.ValidateInstalledAddonsDisabledState();
			}
			catch (Exception e)
			{
				Logger.Error("Failed to validate addons disabled state", e);
			}
		}
	}
}
