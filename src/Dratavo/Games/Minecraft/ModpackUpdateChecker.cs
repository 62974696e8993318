/*
 * Refreshes project data for a game instance's installed mods and updates each mod's update
 * status. It first asks the repository to update every installed mod and the instance's modpack
 * project. It then collects the latest file ids listed for the instance's exact game version,
 * fetches those files in one call, attaches them to each mod's project, and runs the update check
 * once for each mod that has files.
 */
namespace Dratavo.Games.Minecraft
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Dratavo.Common.Extensions;
    using Dratavo.Domain.Games.Instance;
    using Dratavo.Domain.Projects;
    using Dratavo.Domain.Projects.Files;
    using Dratavo.Logging;
    using Dratavo.Radium;
    using Dratavo.Radium.Addons;
    using Dratavo.Radium.Mods;

    internal class ModpackUpdateChecker : IModpackUpdateChecker
    {
        private readonly ILogger _logger;
        private readonly IProjectRepository _projectRepository;
        private readonly IProjectUpdateService _projectUpdateService;

        public ModpackUpdateChecker(
            ILogger logger,
            IProjectRepository projectRepository,
            IProjectUpdateService projectUpdateService)
        {
            _logger = logger;
            _projectRepository = projectRepository;
            _projectUpdateService = projectUpdateService;
        }

        public async Task Check(IGameInstance gameInstance)
        {
            _logger.Info($"Pre-Fetching latest files for instance: {gameInstance.Name}");

            // The refresh runs before the per-mod lookups below, so they read projects after
            // UpdateProjectsAsync has run.
            await PreFetchModpackAddonsAsync(gameInstance);

            var latestFileKeys = new List<ModFilePair>();
            foreach (var addon in gameInstance.InstalledMods)
            {
                var modId = addon.ModID;
                var project = await _projectRepository.GetProjectByIdAsync(modId);
                if (project != null)
                {
                    // Only entries whose game version string equals the instance's are kept, with
                    // the highest file id first.
                    var gameVersionLatestFiles = project.GameVersionLatestFiles
                        .Where(gv => gv.GameVersion == gameInstance.GameVersion)
                        .OrderByDescending(gv => gv.ProjectFileId)
                        .ToArray();

                    if (gameVersionLatestFiles != null && !gameVersionLatestFiles.IsEmpty())
                    {
                        var fileKeys = gameVersionLatestFiles.Select(f => new ModFilePair(addon.ModID, f.ProjectFileId));
                        latestFileKeys.AddRange(fileKeys);
                    }
                }
            }

            // The repository is called only when there are keys. Null or empty results log a
            // warning and end the check, so no mod is checked for updates.
            var latestFiles = latestFileKeys.IsEmpty()
                ? null
                : await _projectRepository.GetProjectFilesAsync(latestFileKeys);

            if (latestFiles == null || latestFiles.IsEmpty())
            {
                Logger.Warn("No latest files found for instance");
                return;
            }

            // Mods that got no files have no group and so are never passed to CheckForUpdates.
            var fileGroups = latestFiles.GroupBy(x => x.ProjectId);
            foreach (var modFilesGroup in fileGroups)
            {
                var mod = gameInstance.InstalledMods.FirstOrDefault(a => a.ModID == modFilesGroup.Key);
                if (mod == null)
                {
                    continue;
                }

                foreach (var modFile in modFilesGroup)
                {
                    // Files are added only when their id is missing, so entries already in the
                    // project's Files dictionary are not replaced.
                    var proj = await _projectRepository.GetProjectByIdAsync(mod.ModID);
                    if (proj != null) 
                    {
                        if (proj.Files == null)
                        {
                            proj.Files = new Dictionary<int, ProjectFile>();
                        }

                        if (!proj.Files.ContainsKey(modFile.Id))
                        {
                            proj.Files.Add(modFile.Id, modFile);
                        }
                    }
                }

                // Runs once per mod, after all of that mod's fetched files have been attached.
                _projectUpdateService.CheckForUpdates(mod, false);
            }
        }

        private async Task PreFetchModpackAddonsAsync(IGameInstance gameInstance)
        {
            // The set removes duplicate ids. A ModpackProjectID of 0 is skipped; any other value
            // is added so the modpack project is refreshed too.
            HashSet<int> modIdsToUpdate = new HashSet<int>(gameInstance.InstalledModIDs);
            if (gameInstance is MinecraftGameInstance minecraftGameInstance && minecraftGameInstance.ModpackProjectID != 0)
            {
                modIdsToUpdate.Add(minecraftGameInstance.ModpackProjectID);
            }

            await _projectRepository.UpdateProjectsAsync(modIdsToUpdate.ToArray(), false);
        }
    }
}
