using Dratavo.Common.Extensions;
using Dratavo.Domain;
using Dratavo.Domain.Games;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Mods.Files;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.GameInstanceGameAdapters.WorldOfWarcraft;
using Dratavo.Radium.Games.GameVersions;
using Dratavo.Radium.Settings.System;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Dratavo.Radium.Mods
{
    internal class ModUpdateService : IModUpdateService
    {
        private const int kModsCategoryClassID = 6;
        private const int kMinecraftGameID = 432;

        private readonly ILogger _logger;
        private readonly IGameRepository _gameRepository;
        private readonly IInstalledModRepository _installedModRepository;

        public ModUpdateService(ILogger logger, IGameRepository gameRepository, IInstalledModRepository installedModRepository)
        {
            _logger = logger;
            _gameRepository = gameRepository;
            _installedModRepository = installedModRepository;
        }

        #region Check For Updates

        #region Game Instances

        public void CheckForUpdates(IGameInstance gameInstance)
        {
            _logger.Info(string.Format("Checking for game instance {0} updates", gameInstance.Name));

            var stopwatch = Stopwatch.StartNew();

            // Refreshes the cache for every installed mod in one batch before the per-mod checks
            // read from it.
            _installedModRepository.UpdateCache(gameInstance.InstalledModIDs, false);

            foreach (var addonInstance in gameInstance.InstalledMods)
            {
                CheckForUpdates(addonInstance);
            }

            _logger.Info(string.Format("Completed checking for updates in instance {0}. Operation took {1} ms", gameInstance.Name, stopwatch.ElapsedMilliseconds));
        }

        #endregion

        #region Mod Instances

        public void CheckForUpdates(IEnumerable<AddonInstance> modInstances)
        {
            // The sequence is enumerated twice, once for the cache refresh and once for the loop.
            _installedModRepository.UpdateCache(modInstances.Select(modInstance => modInstance.ModID), false);

            foreach (var addonInstance in modInstances)
            {
                CheckForUpdates(addonInstance);
            }
        }

        public void CheckForUpdates(AddonInstance addonInstance)
        {
            var latestFile = GetLatestModFile(addonInstance.GameInstance, addonInstance);
            addonInstance.SetLatestFile(latestFile);
            // The latest file must be set before the status is refreshed, since the status is
            // derived from it.
            addonInstance.RefreshStatus(false);
        }

        #endregion

        #region Addon Instances

        public ModFile GetLatestModFile(IGameInstance gameInstance, AddonInstance addonInstance)
        {
            ModFile latestAddonFileResult = null;
            try
            {
                // The loader filter applies only to the mods category; every other category, or an
                // instance without a base loader, matches any loader.
                var modLoaderType = addonInstance.CategoryClassID != kModsCategoryClassID
                    ? ModLoaderType.Any
                    : gameInstance.BaseModLoader?.Type ?? ModLoaderType.Any;
                // An uninstalled addon accepts any file. When nothing suitable is found the
                // installed file is kept, so the addon never looks outdated just for lack of data.
                return GetLatestModFile(
                    gameInstance,
                    addonInstance.ParentAddon,
                    addonInstance.GetPreferredReleaseType(),
                    gameInstance.GameVersion,
                    addonInstance.GetPreferredAlternateFile(),
                    !addonInstance.IsInstalled,
                    gameInstance.GameVersionTypeId,
                    modLoaderType)
                 ?? addonInstance.InstalledFile;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error fetching latest file version");
                // Always null, so a failed lookup leaves the addon with no latest file.
                return latestAddonFileResult;
            }
        }

        public ModFile GetLatestModFile(
            IGameInstance gameInstance,
            Domain.Mods.Mod addon,
            ProjectFileReleaseType releasePreference,
            string gameVersion,
            bool alternatePreference,
            bool acceptAny,
            int? gameVersionTypeId = null,
            ModLoaderType loaderType = ModLoaderType.Any)
        {
            ModFile latestFile = null;

            if (!_gameRepository.TryGet(addon.GameId, out var game))
            {
                return null;
            }

            if (string.IsNullOrEmpty(gameVersion))
            {
                // An empty version is treated like no version, which turns off the version check
                // in the fallback below.
                gameVersion = null;
            }

            var latestFiles = FilterLatestFiles(gameInstance, addon, releasePreference, gameVersion, alternatePreference, acceptAny, gameVersionTypeId, loaderType);

            latestFile = PickLatestFileFromFilteredLatestFiles(addon, releasePreference, latestFile, latestFiles);

            // Fall back to the default file when no acceptable file was found
            if (acceptAny && latestFile == null)
            {
                LogGetAddonFileResult(addon, "latestFile Null, acceptAny", releasePreference, gameVersion, alternatePreference, acceptAny, gameVersionTypeId, latestFiles);
                latestFile = addon.DefaultFile();
                // When a version is given, the default file is kept only if it passed the filter;
                // otherwise the filtered file with the highest release-type sort index wins, with
                // ties going to the newest.
                if (gameVersion != null && latestFiles != null && !latestFiles.Contains(latestFile))
                {
                    latestFile = latestFiles.OrderByDescending(f => f.ReleaseType.SortIndex()).ThenByDescending(f => f.FileDate).FirstOrDefault();
                }
            }

            // #50120 - Occasionally we're unable to determine the gameversion of the latest file, so it won't show anywhere. New call to fetch them all by default
            // Sometimes this fails to return a fully formed set, so check the files array to see if it needs to be amended
            if (latestFile != null)
            {
                // If this is an alternate file, try to get the real file
                if (alternatePreference && latestFile.AlternateFileId != 0)
                {
                    // Swaps an alternate file for the file it points to, but only if that file is
                    // already in the addon's latest files.
                    var realFile = addon.LatestFiles == null ? null : addon.LatestFiles.FirstOrDefault(p => p.Id == latestFile.AlternateFileId);
                    if (realFile != null)
                    {
                        latestFile = realFile;
                    }
                }

                // Ensure the latest file is available on the addon
                if (addon.LatestFiles == null || !addon.LatestFiles.Contains(latestFile))
                {
                    // The selected file is added to the addon's list so later lookups can find it
                    // by reference.
                    var files = addon.LatestFiles == null ? new List<ModFile>() : addon.LatestFiles.ToList();
                    files.Add(latestFile);
                    addon.LatestFiles = files;
                }

                // Validate the file that was selected against the filter. For BCC, we were unable to determine an app version for a shipping file so it
                // fell back to the default file which could sometimes be alpha.
                var fileAppVersionMatches = gameVersionTypeId == null || latestFile?.SortableGameVersion?.Any(version => version.GameVersionTypeId == (int)gameVersionTypeId) == true;
                // The loader check counts only for the Minecraft game id. A null type id always
                // passes the version check.
                var modLoaderMatches = latestFile != null && addon.GameId == kMinecraftGameID && CompareModloader(loaderType, latestFile.GameVersion);

                // A file failing both checks is still returned; the mismatch is only logged.
                if (!fileAppVersionMatches && !modLoaderMatches)
                {
                    LogGetAddonFileResult(addon, "LatestFile Invalid", releasePreference, gameVersion, alternatePreference, acceptAny, gameVersionTypeId, latestFiles, latestFile);
                }

                return latestFile;
            }

            LogGetAddonFileResult(addon, "LatestFile Null", releasePreference, gameVersion, alternatePreference, acceptAny, gameVersionTypeId, latestFiles);
            return null;
        }

        private static ModFile PickLatestFileFromFilteredLatestFiles(
            Domain.Mods.Mod addon,
            ProjectFileReleaseType releasePreference,
            ModFile latestFile,
            List<ModFile> latestFiles)
        {
            if (latestFiles == null)
            {
                return null;
            }

            foreach (var f in latestFiles)
            {
                // Null and unavailable files are never picked.
                if (f == null || !f.IsAvailable) continue;

                if (addon.PackageType == GameSectionPackageMapPackageType.Directory)
                {
                    // Alternate files are not picked for this package type
                    if (f.IsAlternate) continue;
                    if (!f.IsAcceptable(releasePreference)) continue;
                }
                else
                {
                    var releaseTypeMatches = f.IsAcceptable(releasePreference);

                    // When no acceptable file was found, the newest file is taken
                    var latestAddonFileOverride = addon.GameId == kMinecraftGameID &&
                                                  latestFile == null &&
                                                  latestFiles.Last() == f;

                    // In Minecraft, when nothing has matched yet, the last file in date order is
                    // taken even if its release type is not acceptable, so it can still be
                    // replaced by a later acceptable file.
                    if (!releaseTypeMatches && !latestAddonFileOverride) continue;
                }

                // The newest candidate wins. The loop relies on the list being sorted by date,
                // which FilterLatestFiles ensures.
                if (latestFile == null || f.NewerThan(latestFile))
                {
                    latestFile = f;
                }
            }

            return latestFile;
        }

        private List<ModFile> FilterLatestFiles(
            IGameInstance gameInstance,
            Domain.Mods.Mod addon,
            ProjectFileReleaseType releasePreference,
            string gameVersion,
            bool alternatePreference,
            bool acceptAny,
            int? gameVersionTypeId = null,
            ModLoaderType loaderType = ModLoaderType.Any)
        {
            // With the filter on, the list comes from the version index and is null when the
            // version is empty or nothing matches.
            var latestFiles = gameInstance.ApplyGameVersionFilterOnAvailableUpdates
                ? LatestFilesByGameVersionAndModloader(addon, gameVersion, loaderType)
                : addon.LatestFiles;

            latestFiles = FilterByGameVersionTypeId(gameVersionTypeId, latestFiles);

            if (latestFiles == null)
            {
                LogGetAddonFileResult(addon, "LatestFiles Null", releasePreference, gameVersion, alternatePreference, acceptAny, gameVersionTypeId, latestFiles);
                return null;
            }

            // Keep only the files that match the mod loader
            if (addon.GameId == kMinecraftGameID &&
                addon.CategorySection.PackageType == GameSectionPackageMapPackageType.ModFoldersAndFiles &&
                loaderType != ModLoaderType.Any)
            {
                // Where never returns null, so the null check below only guards against the
                // earlier result.
                latestFiles = latestFiles.Where(f => CompareModloader(loaderType, f.GameVersion))?.ToList();
            }

            if (latestFiles == null)
            {
                LogGetAddonFileResult(addon, "LatestFiles Null", releasePreference, gameVersion, alternatePreference, acceptAny, gameVersionTypeId, latestFiles);
                return null;
            }

            // Sorting oldest to newest is required by the last-file override in
            // PickLatestFileFromFilteredLatestFiles.
            return latestFiles.OrderBy(f => f.FileDate).ToList();
        }

        private static List<ModFile> FilterByGameVersionTypeId(int? gameVersionTypeId, List<ModFile> latestFiles)
        {
            if (gameVersionTypeId == null)
            {
                return latestFiles;
            }

            return latestFiles?.Where(f => f.SupportsGameVersionTypeId(gameVersionTypeId.Value)).ToList();
        }

        /// <summary>
        /// Compare the modloader with the list of gameversions from the latest files to determine if this is the correct loader
        /// </summary>
        /// <param name="loaderType">Specified ModLoaderType</param>
        /// <param name="gameVersion">List of gameversions to compare</param>
        private static bool CompareModloader(ModLoaderType loaderType, List<string> gameVersion)
        {
            // A file that names none of the known loaders counts as Forge. Otherwise one of its
            // tags must equal the loader name, ignoring case; for example "Fabric" matches Fabric.
            return !gameVersion.Any(loader =>
                {
                    var name = loader.ToString().ToLower();
                    return name.Equals("fabric") || name.Equals("forge") || name.Equals("quilt") || name.Equals("neoforge");
                })
                ? loaderType == ModLoaderType.Forge
                : gameVersion.Any(loader => loader.ToString().ToLower().Equals(loaderType.ToString().ToLower()));
        }

        public void LogGetAddonFileResult(Domain.Mods.Mod addon, string logString, ProjectFileReleaseType releasePreference, string gameVersion, bool alternatePreference, bool acceptAny, int? gameVersionTypeId, List<ModFile> latestFiles, ModFile latestFile = null)
        {
            // Only log errors where it truly matters
            // #55101 - Do not log for Java Edition, as there are many Addons that do not have valid Addons and no way to determine that
            // BCC and Fallen Realms are checked immediately post install, so may not always be up to date
            // Both of these cases fall back to the default file
            if (addon.GameId != WoWAddonConstants.kWoWGameID)
            {
                // Only the WoW game id is logged, as explained above; every other game returns
                // silently.
                return;
            }

            _logger.Info(string.Format("Failed to fetch appropriate file ({0}): gameName: {1}, modName: {2}, modId: {3}, releasePref: '{4}', gameVersion: '{5}', alternatePreference: '{6}', acceptAny: '{7}', gameVersionTypeId: '{8}', LatestFiles: '{9}', LatestFile: '{10}'",
                logString,
                addon.GameName,
                addon.Name,
                addon.Id,
                releasePreference,
                gameVersion,
                alternatePreference,
                acceptAny,
                gameVersionTypeId,
                latestFiles == null ? "null" : latestFiles.Count.ToString(),
                latestFile == null ? "null" : latestFile.ToString()));
        }

        #endregion

        #region General

        public List<ModFile> LatestFilesByGameVersionAndModloader(Domain.Mods.Mod addon, string gameVersion, ModLoaderType loaderType)
        {
            try
            {
                if (string.IsNullOrEmpty(gameVersion) || addon == null || addon.GameVersionLatestFiles == null)
                {
                    return null;
                }

                // Fetch all Latest Files matching the gameversion
                var lfs = addon.GameVersionLatestFiles
                    .Where(gv => gv.GameVersion == gameVersion && (loaderType == ModLoaderType.Any || gv.ModLoader == loaderType || (loaderType == ModLoaderType.Forge && gv.ModLoader == ModLoaderType.Any)))
                    .OrderByDescending(gv => gv.ProjectFileId)
                    .ToArray();

                if (lfs.IsEmpty())
                {
                    return null;
                }

                var latestFiles = new List<ModFile>();

                if (addon.Files == null)
                {
                    addon.Files = new Dictionary<int, ModFile>();
                }

                for (var i = 0; i < lfs.Length; i++)
                {
                    var latest = lfs[i];

                    // Files already in the addon's latest list are reused without a fetch.
                    var file = addon.LatestFiles?.FirstOrDefault(p => p.Id == latest.ProjectFileId);
                    if (file != null)
                    {
                        latestFiles.Add(file);
                        continue;
                    }

                    // The lock is on addon.Files, so two different entries cannot write to Files
                    // at the same time.
                    lock (addon.Files)
                    {
                        if (!addon.Files.ContainsKey(latest.ProjectFileId))
                        {
                            // The fetched result is cached even when it is null, but a null entry
                            // is not added to the returned list.
                            file = _installedModRepository.GetAddonFileById(addon.Id, latest.ProjectFileId, true);
                            addon.Files[latest.ProjectFileId] = file;
                        }
                        else
                        {
                            file = addon.Files[latest.ProjectFileId];
                        }
                    }

                    if (file != null) latestFiles.Add(file);
                }

                // An empty result becomes null, so callers only need to check for null.
                return !latestFiles.IsEmpty() ? latestFiles : null;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error retrieiving Latest file by game version");
                return null;
            }
        }

        #endregion

        #endregion
    }
}
