/*
 * Refreshes addon metadata for every Minecraft game instance so that update checks have current
 * file data. RunAsync works through the instances one at a time via the exclusive task scheduler.
 * For each instance, it refreshes project records for installed addons and any modpack. It then
 * collects the IDs of the latest files that match the instance's game version and fetches those
 * files in one batch from the addon service. Next it merges them into each addon's file dictionary
 * and runs an update check per addon. Finally it validates the addons' disabled state. A failure
 * in one instance is logged, and the loop moves on to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Mods;
using ILogger = Dratavo.Logging.ILogger;

namespace Dratavo.Games.Minecraft
{
    internal class LatestFilesPrefetchService: ILatestFilesPrefetchService
    {
        private readonly ILogger _logger;
        private readonly IExclusiveTaskScheduler _exclusiveTaskScheduler;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly IProjectUpdateService _projectUpdateService;

        public LatestFilesPrefetchService(ILogger logger,
                                          IExclusiveTaskScheduler exclusiveTaskScheduler,
                                          IGameInstanceRepository gameInstanceRepository,
                                          IProjectRepository projectRepository,
                                          IProjectUpdateService projectUpdateService)
        {
            _logger = logger;
            _exclusiveTaskScheduler = exclusiveTaskScheduler;
            _gameInstanceRepository = gameInstanceRepository;
            _projectRepository = projectRepository;
            _projectUpdateService = projectUpdateService;
        }

        public async Task RunAsync()
        {
            IEnumerable<IGameInstance> instances = _gameInstanceRepository.GetByGameId(GameId.Minecraft);
            foreach (IGameInstance gameInstance in instances)
            {
                try
                {
                    // Each instance's work is awaited before the next instance begins, so
                    // instances are processed sequentially, never in parallel.
                    await _exclusiveTaskScheduler.Run(async () =>
                    {
                        await PreFetchLatestFilesAsync(gameInstance);
                        // Runs only if the prefetch above completed without throwing.
                        SafeValidateInstalledAddonsDisabledState(gameInstance);
                    });
                }
                catch (Exception e)
                {
                    // Catching per instance keeps one failing instance from stopping the rest.
                    // Exceptions raised by the scheduler itself also land here.
                    _logger.Error(e, $"Failed prefetching latest files for game instance {gameInstance.Guid} - {gameInstance.Name}");
                }
            }
        }

        private async Task PreFetchLatestFilesAsync(IGameInstance gameInstance)
        {
            _logger.Info($"Pre-Fetching latest files for instance: {gameInstance.Name}");
            // Refreshes project records for the installed addons and the modpack before any
            // latest-file data is read below.
            await PreFetchModpackAddonsAsync(gameInstance);
            List<int> fileIds = new();
            foreach (AddonInstance modInstance in gameInstance.InstalledMods)
            {
                // A null Mod makes files null. An addon with no latest file for this exact game
                // version yields an empty array, so it contributes no IDs.
                GameVersionLatestFile[] files = modInstance.Mod?.GameVersionLatestFiles.Where(gv => gv.GameVersion == gameInstance.GameVersion)
                                                                   .OrderByDescending(gv => gv.ProjectFileId)
                                                                   .ToArray();
                if (files is not null && !files.IsEmpty())
                {
                    IEnumerable<int> fIds = files.Select(f => f.ProjectFileId);
                    fileIds.AddRange(fIds);
                }
            }

            // The addon service is called only when at least one ID was collected, and one batched
            // request covers all addons.
            IEnumerable<ProjectFile> projectFiles = fileIds.IsEmpty() ? null : await Radium.Core.BadServiceLocator.Instance.AddonServiceClient.GetProjectFilesAsync(fileIds);
            // Both "no IDs collected" and "the service returned nothing" end here, so no update
            // check runs for this instance.
            if (projectFiles == null || projectFiles.IsEmpty())
            {
                Logger.Warn("No latest files found for instance");
                return;
            }
            // Grouping by project lets each addon get a single update check after all its files
            // are merged. For example, three files from two projects produce two groups and two
            // CheckForUpdates calls. A group whose project matches no installed addon is skipped.
            foreach (IGrouping<int, ProjectFile> modFilesGroup in projectFiles.GroupBy(x => x.ProjectId))
            {
                AddonInstance addonInstance = gameInstance.InstalledMods.FirstOrDefault(a => a.ModID == modFilesGroup.Key);
                if (addonInstance is null)
                {
                    continue;
                }
                foreach (ProjectFile projectFile in modFilesGroup)
                {
                    if (addonInstance.Mod.Files is null)
                    {
                        // The file dictionary is created on first use.
                        addonInstance.Mod.Files = new Dictionary<int, ProjectFile>();
                    }
                    // A file already stored under its ID is kept, so repeated runs never add a
                    // duplicate key.
                    if (!addonInstance.Mod.Files.ContainsKey(projectFile.Id))
                    {
                        addonInstance.Mod.Files.Add(projectFile.Id, projectFile);
                    }
                }

                _projectUpdateService.CheckForUpdates(addonInstance);
            }
        }

        private async Task PreFetchModpackAddonsAsync(IGameInstance gameInstance)
        {
            // The set removes any overlap between the installed addon IDs and the modpack ID.
            HashSet<int> modIds = new(gameInstance.InstalledModIDs);
            // A modpack ID of 0 is skipped, so only a nonzero modpack project is refreshed along
            // with the addons.
            if (gameInstance is MinecraftGameInstance minecraftGameInstance && minecraftGameInstance.ModpackProjectID != 0)
            {
                modIds.Add(minecraftGameInstance.ModpackProjectID);
            }

            await _projectRepository.UpdateProjectsAsync(modIds.ToArray(), false);
        }

        private void SafeValidateInstalledAddonsDisabledState(IGameInstance gameInstance)
        {
            // Non-Minecraft instances have no disabled-state check and return here.
            if (gameInstance is not MinecraftGameInstance minecraftGameInstance)
            {
                return;
            }

            try
            {
                minecraftGameInstance.ValidateInstalledAddonsDisabledState();
            }
            catch (Exception e)
            {
                // Validation errors are logged and swallowed, so the instance's scheduled work
                // still completes.
                Logger.Error("Failed to validate addons disabled state", e);
            }
        }
    }
}
