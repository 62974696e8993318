/*
 * Works out the newest suitable project file for installed addons and modpacks, then records it or
 * announces it. The async entry points first refresh project definitions through the project
 * repository, then check each addon or modpack one at a time. The instance-level GetLatestModFile
 * chooses a loader filter and preferences and calls the project-level overload. That overload
 * narrows the candidates in FilterLatestFiles, chooses one in
 * PickLatestFileFromFilteredLatestFiles, then applies the default-file and alternate-file
 * fallbacks. Along the way the Project object is changed in place: the chosen file is added to its
 * LatestFiles and fetched files are cached in its Files dictionary.
 */
using Dratavo.Common.Extensions;
using Dratavo.Domain.Events;
using Dratavo.Domain.Games;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Radium.Mods
{
    internal class ProjectUpdateService : IProjectUpdateService
    {
        /// <summary>
        /// Compared with Project.GameId. The first turns on the Minecraft-only rules below; the
        /// second is the only game for which LogGetAddonFileResult writes anything.
        /// </summary>
        private const int kMinecraftGameId = 432;
        private const int kWorldOfWarcraftGameId = 1;

        private readonly ILogger _logger;
        private readonly IEventBusService _eventBusService;
        private readonly IGameRepository _gameRepository;
        private readonly IProjectRepository _projectRepository;

        public ProjectUpdateService(ILogger logger, IEventBusService eventBusService, IGameRepository gameRepository, IProjectRepository projectRepository)
        {
            _logger = logger;
            _eventBusService = eventBusService;
            _gameRepository = gameRepository;
            _projectRepository = projectRepository;
        }

        public async Task CheckForUpdatesAsync(IGameInstance gameInstance, bool invalidateCache = false)
        {
            _logger.Info($"Checking for game instance {gameInstance.Name} updates");
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // Awaited before the loop because each check reads its project from the repository;
            // invalidateCache is passed straight through.
            await _projectRepository.UpdateProjectsAsync(gameInstance.InstalledModIDs, invalidateCache);

            foreach (var addon in gameInstance.InstalledMods)
            {
                CheckForUpdates(addon);
            }

            _logger.Info($"Completed checking for updates in instance {gameInstance.Name}. Operation took {sw.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// Same flow as the instance overload, but it never invalidates cached definitions and logs
        /// no timing. modInstances is enumerated twice, once for the IDs and once for the checks.
        /// </summary>
        public async Task CheckForUpdatesAsync(System.Collections.Generic.IEnumerable<AddonInstance> modInstances)
        {
            // Update project definition
            await _projectRepository.UpdateProjectsAsync(modInstances.Select(modInstance => modInstance.ModID), false);

            foreach (var addon in modInstances)
            {
                CheckForUpdates(addon);
            }
        }

        /// <summary>
        /// The latest file is stored even when it is null (a local addon or a failed lookup), and
        /// the status is refreshed only after it is set.
        /// </summary>
        public void CheckForUpdates(AddonInstance addonInstance, bool forceUpdate = false)
        {
            ProjectFile latestFile = GetLatestModFile(addonInstance.GameInstance, addonInstance, forceUpdate);
            addonInstance.SetLatestFile(latestFile);
            addonInstance.RefreshStatus();
        }

        public async Task CheckForModpacksUpdatesAsync(System.Collections.Generic.IEnumerable<Dratavo.Domain.Modpacks.ModpackInstance> installedModpacks)
        {
            if (installedModpacks == null || installedModpacks.IsEmpty())
            {
                return;
            }

            // Modpacks with ProjectId 0 are skipped. This is a lazy query, so the filter runs
            // again for the emptiness check, for the ID list and for the loop.
            var modpacksToCheck = installedModpacks.Where(modpack => modpack.ProjectId != 0);
            if (modpacksToCheck.IsEmpty())
            {
                return;
            }

            var modpackIds = modpacksToCheck.Select(modpack => modpack.ProjectId);
            await _projectRepository.UpdateProjectsAsync(modpackIds, false);

            foreach(var modpack in modpacksToCheck)
            {
                await CheckForModpackUpdateAsync(modpack);
            }
        }

        public ProjectFile GetLatestModFile(IGameInstance gameInstance, AddonInstance addonInstance, bool forceUpdate = false)
        {
            // Local addons have no remote project, so they get no latest file.
            if (addonInstance.IsLocal)
            {
                return null;
            }

            ProjectFile latestFile = null;
            try
            {
                // forceUpdate is passed through to the repository lookup. A missing project throws
                // into the catch below, so the caller gets null after an error is logged.
                Project addon = _projectRepository.GetProjectById(addonInstance.ModID, true, forceUpdate);
                if (addon == null)
                {
                    throw new InvalidOperationException($"Unable to find project {addonInstance.ModID}. Aborting update check for installed project {addonInstance.ID}");
                }

                // Only CategoryClassID 6 filters by loader. It takes the instance's base mod
                // loader type, or Any when the instance has none; every other class uses Any.
                Domain.Minecraft.ModLoader.ModLoaderType loaderType = addonInstance.CategoryClassID switch
                {
                    6 => gameInstance.BaseModLoader?.Type ?? ModLoaderType.Any,// Special case for looking for correct modloader type
                    _ => ModLoaderType.Any                        // Don't look for modloader type for most projects
                };
                // acceptAny is true only when the addon is not installed. If the lookup yields
                // null, an installed addon falls back to its installed file, so it reports itself
                // as the latest.
                latestFile = GetLatestModFile(
                    addon,
                    addonInstance.GetPreferredReleaseType(),
                    gameInstance.GameVersion, // Prefer instance game version to set by user data
                    addonInstance.GetPreferredAlternateFile(),
                    !addonInstance.IsInstalled, // If we don't have it installed, get anything
                    gameInstance.ApplyGameVersionFilterOnAvailableUpdates,
                    gameInstance.GameVersionTypeId,
                    loaderType
                ) ?? addonInstance.InstalledFile;
            }
            catch (Exception exc)
            {
                // Catching just in case things go wrong, don't want to stop the whole app.
                _logger.Error(exc, "Error fetching latest file version");
            }

            return latestFile;
        }

        public ProjectFile GetLatestModFile(Project addon, ProjectFileReleaseType releasePreference, string gameVersion, bool alternatePreference, bool acceptAny, bool applyGameVersionFilterOnAvailableUpdates = false, int? gameVersionTypeId = null, ModLoaderType loaderType = ModLoaderType.Any)
        {
            ProjectFile latestFile = null;
            
            // Projects whose GameId the game repository does not know return null without logging
            // anything.
            if (!_gameRepository.TryGet(addon.GameId, out _))
            {
                return latestFile;
            }
            
            // Empty is turned into null so that the later gameVersion != null test treats an empty
            // version as no version.
            if (string.IsNullOrEmpty(gameVersion))
            {
                gameVersion = null;
            }

            var latestFiles = FilterLatestFiles(addon, releasePreference, gameVersion, alternatePreference, acceptAny, applyGameVersionFilterOnAvailableUpdates, gameVersionTypeId, loaderType);
            // latestFile is still null here, so picking starts with no candidate.
            latestFile = PickLatestFileFromFilteredLatestFiles(addon, releasePreference, latestFile, latestFiles);

            if (acceptAny && latestFile == null)
            {
                LogGetAddonFileResult(addon, "latestFile Null, acceptAny", releasePreference, gameVersion, alternatePreference, acceptAny, gameVersionTypeId, latestFiles, latestFile);

                // With acceptAny, the project's default file is the fallback. If a version was
                // given and the filtered list lacks that default, the newest file of the
                // best-ranked release type in the filtered list is used instead.
                latestFile = addon.DefaultFile();

                // Example: version "1.20.1", filtered list [A, B], and default file D not in that
                // list. D is replaced by whichever of A or B has the higher release-type
                // SortIndex, with the newer FileDate breaking ties. A null filtered list keeps D;
                // an empty one gives null.
                if(gameVersion != null && latestFiles != null && !latestFiles.Contains(latestFile))
                {
                    latestFile = latestFiles
                        .OrderByDescending(f => f.ReleaseType.SortIndex())
                        .ThenByDescending(f => f.FileDate)
                        .FirstOrDefault();
                }
            }

            if (latestFile != null)
            {
                // An AlternateFileId of 0 means there is no alternate. The alternate is used only
                // if it is already in the project's LatestFiles; otherwise the chosen file stays.
                if (alternatePreference && latestFile.AlternateFileId != 0)
                {
                    ProjectFile alternateFile = addon.LatestFiles == null ? null : addon.LatestFiles.FirstOrDefault(p => p.Id == latestFile.AlternateFileId);
                    if (alternateFile != null)
                    {
                        // use alternate if available
                        latestFile = alternateFile;
                    }
                }
                // Makes sure the returned file appears in the project's LatestFiles. A new list is
                // built and assigned instead of adding to the existing one, so the old list object
                // is left unchanged.
                if (addon.LatestFiles == null || !addon.LatestFiles.Contains(latestFile))
                {
                    var latestFilesClone = addon.LatestFiles == null ? new System.Collections.Generic.List<ProjectFile>() : addon.LatestFiles.ToList();
                    latestFilesClone.Add(latestFile);
                    addon.LatestFiles = latestFilesClone;
                }

                // Non-short-circuit | on bool and bool?. With no type id the result is true.
                // Otherwise it is true if some sortable game version has that type id, false if
                // none has, and null if SortableGameVersion is null, since false | null is null.
                var found = gameVersionTypeId == null 
                    | latestFile?.SortableGameVersion?.Any(version => version.GameVersionTypeId == gameVersionTypeId);
                // For Minecraft, a file whose GameVersion list passes CompareModloader for the
                // loader counts as acceptable even when the type-id check failed.
                bool isLastChanceSolution = latestFile != null
                            && addon.GameId == kMinecraftGameId
                            && CompareModloader(loaderType, latestFile.GameVersion);

                // Both checks only decide whether to log; the file is returned either way.
                if(found != true && !isLastChanceSolution)
                {
                    LogGetAddonFileResult(addon, "LatestFile Invalid", releasePreference, gameVersion, alternatePreference, acceptAny, gameVersionTypeId, latestFiles, latestFile);
                }

                return latestFile;
            }

            LogGetAddonFileResult(addon, "LatestFile Null", releasePreference, gameVersion, alternatePreference, acceptAny, gameVersionTypeId, latestFiles);
            return null;
        }

        private async Task CheckForModpackUpdateAsync(Dratavo.Domain.Modpacks.ModpackInstance modpackInstance)
        {
            var modpackProject = await _projectRepository.GetProjectByIdAsync(modpackInstance.ProjectId);
            if (modpackProject == null)
            {
                _logger.Error($"Failed to GetAddonById - ProjectId: ${modpackInstance.ProjectId}");
                return;
            }

            // Modpacks always ask for Release files, with no game version, no alternate preference
            // and acceptAny set, so the default-file fallback applies.
            var latestFile = GetLatestModFile(modpackProject, ProjectFileReleaseType.Release, null, false, true);
            // The event is published only when a file was found and its Id differs from the
            // installed FileId.
            if (latestFile != null && latestFile.Id != modpackInstance.FileId)
            {
                await _eventBusService.Publish(new Domain.Events.Projects.Installed.InstalledProjectLatestFileChangedEvent(modpackInstance, latestFile));
            }
        }

        /// <summary>
        /// Walks the list in its given order (oldest FileDate first, as FilterLatestFiles returns
        /// it) and keeps the newest accepted file according to NewerThan. Null and unavailable
        /// files are always skipped.
        /// </summary>
        private static ProjectFile PickLatestFileFromFilteredLatestFiles(Project addon, ProjectFileReleaseType releasePreference, ProjectFile latestFile, System.Collections.Generic.List<ProjectFile> latestFiles)
        {
            if (latestFiles == null)
            {
                return null;
            }

            foreach (ProjectFile file in latestFiles)
            {
                // for texture packs, it is absolutely required to attach release file, not alternate
                if (addon.PackageType == GameSectionPackageMapPackageType.CopyFile)
                {
                    // CopyFile packages also reject alternates and any file not acceptable for the
                    // release preference, with no last-chance exception.
                    if ((file == null) || !file.IsAvailable || file.IsAlternate || !file.IsAcceptable(releasePreference))
                    {
                        continue;
                    }
                }
                else 
                {
                    if ((file == null) || !file.IsAvailable)
                    {
                        continue;
                    }
                    bool fileIsValidForGame = file.IsAcceptable(releasePreference); 
                    // Last-chance rule for Minecraft: if nothing has been accepted yet and this is
                    // the final list entry, it is taken despite the release preference. Example:
                    // preference Release and list [alpha, beta], both rejected by IsAcceptable;
                    // alpha is skipped, while beta is last and taken.
                    bool isLastChanceSolution = addon.GameId == kMinecraftGameId && latestFile == null && latestFiles.Last() == file;
                    if (!fileIsValidForGame && !isLastChanceSolution)
                    {
                        continue;
                    }
                }

                // The first accepted file becomes the candidate; later ones replace it only when
                // NewerThan says so.
                if (latestFile == null || file.NewerThan(latestFile))
                {
                    latestFile = file;
                }
            }

            return latestFile;
        }

        private System.Collections.Generic.List<ProjectFile> FilterLatestFiles(Project addon, ProjectFileReleaseType releasePreference, string gameVersion, bool alternatePreference, bool acceptAny, bool applyGameVersionFilterOnAvailableUpdates = false, int? gameVersionTypeId = null, ModLoaderType loaderType = ModLoaderType.Any)
        {
            // With the flag set, candidates come from the per-game-version table and are null when
            // nothing matches; otherwise the project's LatestFiles is used as it is.
            var latestFiles = applyGameVersionFilterOnAvailableUpdates // forge is game version specific thus this flag is needed
                ? LatestFilesByGameVersionAndModloader(addon, gameVersion, loaderType)
                : addon.LatestFiles;
            
            latestFiles = FilterByGameVersionTypeId(gameVersionTypeId, latestFiles);

            if (latestFiles == null)
            {
                LogGetAddonFileResult(addon, "LatestFiles Null", releasePreference, gameVersion, alternatePreference, acceptAny, gameVersionTypeId, latestFiles);

                return null;
            }

            // Minecraft modpacks with a specific loader keep only the files whose GameVersion list
            // passes CompareModloader.
            if(
                addon.GameId == kMinecraftGameId &&
                addon.CategorySection.PackageType == GameSectionPackageMapPackageType.ModPack &&
                loaderType != ModLoaderType.Any
                )
            {
                latestFiles = latestFiles.Where(f => CompareModloader(loaderType, f.GameVersion))?.ToList();
            }
            
            if(latestFiles == null)
            {
                LogGetAddonFileResult(addon, "LatestFiles Null", releasePreference, gameVersion, alternatePreference, acceptAny, gameVersionTypeId, latestFiles);

                return null;
            }

            // Sorted oldest first by FileDate; PickLatestFileFromFilteredLatestFiles relies on
            // this order when its last-chance rule looks at the final entry.
            return latestFiles.OrderBy(f => f.FileDate)?.ToList();
        }

        /// <summary>
        /// Without a type id the list is returned untouched, null included; with one, a new list
        /// holds only the files that support it.
        /// </summary>
        private static System.Collections.Generic.List<ProjectFile> FilterByGameVersionTypeId(int? gameVersionTypeId, System.Collections.Generic.List<ProjectFile> latestFiles)
        {
            if (!gameVersionTypeId.HasValue)
            {
                return latestFiles;
            }

            if (latestFiles == null)
            {
                return null;
            }

            return latestFiles
                .Where(f => f.SupportsGameVersionTypeId(gameVersionTypeId.Value))
                .ToList();
        }

        /// <summary>
        /// The list holds game version strings and may also hold loader names. If no entry is
        /// fabric, forge, quilt or neoforge (in any case), only Forge matches. Otherwise the name
        /// of loaderType must equal an entry, ignoring case. Example: ["1.20.1"] matches only
        /// Forge; ["1.20.1", "Fabric"] matches a loader named Fabric but not Any.
        /// </summary>
        private static bool CompareModloader(ModLoaderType loaderType, System.Collections.Generic.List<string> gameVersion)
        {
            bool isForgePresent = gameVersion.Any(loader =>
            {
                string forgeKeyword = loader.ToString().ToLower();
                if (forgeKeyword.Equals("fabric") || forgeKeyword.Equals("forge") || forgeKeyword.Equals("quilt") || forgeKeyword.Equals("neoforge"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            });

            if (!isForgePresent)
            {
                return loaderType == ModLoaderType.Forge;
            }

            return gameVersion.Any(loader => loader.ToString().Equals(loaderType.ToString(), StringComparison.OrdinalIgnoreCase));
        }

        private System.Collections.Generic.List<ProjectFile> LatestFilesByGameVersionAndModloader(Project addon, string gameVersion, ModLoaderType loaderType)
        {
            try
            {
                // Returns null for an empty version, a null project or a missing per-version
                // table; callers treat null as having no candidates.
                if (string.IsNullOrEmpty(gameVersion) || addon is null || addon.GameVersionLatestFiles is null)
                { 
                    return null;
                }
                // Keeps entries for this exact version string. Any accepts every loader, and Forge
                // also accepts entries marked Any. The highest ProjectFileId comes first, though
                // FilterLatestFiles later sorts the list by date.
                var versionLatestFiles = addon.GameVersionLatestFiles
                    .Where(gv => gv.GameVersion == gameVersion &&
                        (loaderType == ModLoaderType.Any || gv.ModLoader == loaderType || (loaderType == ModLoaderType.Forge && gv.ModLoader == ModLoaderType.Any)))
                    .OrderByDescending(gv => gv.ProjectFileId)
                    .ToArray();
                
                if(versionLatestFiles.IsEmpty())
                {
                    return null;
                }
                var latestFiles = new System.Collections.Generic.List<ProjectFile>();
                if(addon.Files == null)
                {
                    // Creates the project's file cache in place, so this lookup changes the
                    // Project object.
                    addon.Files = new System.Collections.Generic.Dictionary<int, ProjectFile>();
                }
                foreach (var latest in versionLatestFiles)
                {
                    // Files missing from LatestFiles are fetched once and cached in addon.Files. A
                    // cached or fetched null is not added to the list.
                    ProjectFile file = addon.LatestFiles == null ? null : addon.LatestFiles.FirstOrDefault(p => p.Id == latest.ProjectFileId);
                    if (file != null)
                    {
                        latestFiles.Add(file);
                    }
                    else
                    {
                        // The lock is taken on addon.Files, so access to the shared cache is
                        // serialized across different entries.
                        lock (addon.Files) 
                        {
                            if (!addon.Files.ContainsKey(latest.ProjectFileId))
                            {
                                file = _projectRepository.GetAddonFileById(addon.Id, latest.ProjectFileId);
                                // A null result is cached too, so a missing file is not fetched
                                // again on later checks.
                                addon.Files[latest.ProjectFileId] = file;
                            }
                            else
                            {
                                file = addon.Files[latest.ProjectFileId];
                            }
                        }
                        if (file != null) latestFiles.Add(file);
                    }
                }
                // An empty result is reported as null, the same as having no matching entries.
                return latestFiles.IsEmpty() ? null : latestFiles;
            }
            catch (Exception ex)
            {
                // Any error, including one from the repository fetch, yields null as if nothing
                // had matched.
                _logger.Error(ex, "Error retrieiving Latest file by game version");
                return null;
            }
        }

        private void LogGetAddonFileResult(Project addon,
            string logString,
            ProjectFileReleaseType releasePreference,
            string gameVersion,
            bool alternatePreference,
            bool acceptAny,
            int? gameVersionTypeId,
            System.Collections.Generic.List<ProjectFile> latestFiles,
            ProjectFile latestFile = null)
        {
            // Logging happens only for the game matching kWorldOfWarcraftGameId; for every other
            // game this method does nothing.
            if (addon.GameId == kWorldOfWarcraftGameId)
            {
                _logger.Info($"Failed to fetch appropriate file ({logString}): gameId: {addon.GameId}, modName: {addon.Name}, modId: {addon.Id}, releasePref: '{releasePreference}', gameVersion: '{gameVersion}', alternatePreference: '{alternatePreference}', acceptAny: '{acceptAny}', gameVersionTypeId: '{gameVersionTypeId}', LatestFiles: '{(latestFiles == null ? "null" : latestFiles.Count.ToString())}', LatestFile: '{(latestFile == null ? "null" : latestFile.ToString())}'");
            }
        }
    }
}
