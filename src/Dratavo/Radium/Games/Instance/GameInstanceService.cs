/*
 * Manages the lifecycle of stored game instances: initializing them, refreshing the availability
 * of their installed files, checking for updates, verifying or repairing installs, removing
 * invalid ones and triggering full rescans. Most of the work is delegated to injected repositories
 * and services, and the class keeps no other state. VerifyOrRemove relies on
 * AttemptInstanceRepair, which can change the install path through SetInstallPath, so a successful
 * repair can also start a full scan of an initialized instance. ScanUntrackedModFiles asks for a
 * full scan only when a top-level file in a section folder is untracked yet recognized by the
 * game's mod file analyzer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Detection;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Mods;

namespace Dratavo.Radium.Games.Instance
{
    internal class GameInstanceService : IGameInstanceService
    {
        private readonly ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IGameRepository _gameRepository;
        private readonly IGameInstanceDatabaseDelegate _gameInstanceDatabaseDelegate;
        private readonly IGameDetectionService _gameDetectionService;
        private readonly IProjectRepository _projectRepository;
        private readonly IProjectUpdateService _projectUpdateService;
        private readonly IGameInstanceScanService _gameInstanceScanService;
        private readonly IGameModFileAnalyzerFactory _gameModFileAnalyzerFactory;

        public GameInstanceService(
            ILogger logger,
            IGameInstanceRepository gameInstanceRepository,
            IGameRepository gameRepository,
            IGameInstanceDatabaseDelegate gameInstanceDatabaseDelegate,
            IGameDetectionService gameDetectionService,
            IProjectRepository projectRepository,
            IProjectUpdateService projectUpdateService,
            IGameInstanceScanService gameInstanceScanService,
            IGameModFileAnalyzerFactory gameModFileAnalyzerFactory
        )
        {
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _gameRepository = gameRepository;
            _gameInstanceDatabaseDelegate = gameInstanceDatabaseDelegate;
            _gameDetectionService = gameDetectionService;
            _projectRepository = projectRepository;
            _projectUpdateService = projectUpdateService;
            _gameInstanceScanService = gameInstanceScanService;
            _gameModFileAnalyzerFactory = gameModFileAnalyzerFactory;
        }

        /// <inheritdoc />
        public void InitializeInstance(IGameInstance gameInstance)
        {
            gameInstance.Initialize();
        }

        /// <inheritdoc />
        public async Task UpdateInstalledFileAvailabilityAsync(IGameInstance gameInstance)
        {
            // Project records for all installed mod ids are updated first, and the file records
            // are fetched only after that call completes.
            await _projectRepository.UpdateProjectsAsync(gameInstance.InstalledModIDs, false).ConfigureAwait(false);

            _logger.Info($"Updating game instance {gameInstance.Guid} - {gameInstance.Name} installed files availability status");
            // Local mods are left out of both the file lookup and the availability update, so
            // their IsAvailable flag keeps its previous value.
            var installedMods = gameInstance.InstalledMods.Where(mod => !mod.IsLocal).ToArray();
            // Mods with a null InstalledFile are logged and left out of this request by
            // GetInstalledModFilePairs.
            var fileIds = GetInstalledModFilePairs(installedMods);
            var files = await _projectRepository.GetProjectFilesAsync(fileIds).ConfigureAwait(false);
            // ToDictionary throws if two returned files share an Id. The dictionary gives each mod
            // below a direct lookup by file id.
            var filesDict = files.ToDictionary(x => x.Id, x => x);
            foreach (var mod in installedMods)
            {
                // A null InstalledFile is skipped here, because the lookup and the assignment at
                // the end of the loop would dereference it.
                if (mod.InstalledFile?.Id == default)
                {
                    _logger.Error("Skipping mod " + mod.GetDebugInfo() + " file availability status update. since it has not installed file id");
                    continue;
                }

                // A file id that the repository did not return leaves that mod's flag unchanged
                // and is logged as an error.
                if (!filesDict.TryGetValue(mod.InstalledFile.Id, out var modFile))
                {
                    _logger.Error($"Skipping mod " + mod.GetDebugInfo() + " file availability status update. since we can't find its mod file");
                    continue;
                }

                if (modFile is null)
                {
                    _logger.Warn($"ModFile: '{mod.FileNameOnDisk} ({mod.InstalledFile?.Id})' for Mod {mod.GetDebugInfo()} was not found");
                }

                if (modFile is {IsAvailable: false})
                {
                    _logger.Warn($"ModFile: '{mod.FileNameOnDisk} ({mod.InstalledFile?.Id})' for Mod {mod.GetDebugInfo()} is marked as unavailable");
                }

                // The flag becomes true only for a non-null file marked available. For example, a
                // null entry and a file with IsAvailable false both set it to false.
                mod.InstalledFile.IsAvailable = modFile is {IsAvailable: true};
            }
        }

        /// <inheritdoc />
        public Task CheckForUpdatesAsync(IGameInstance gameInstance)
        {
            return _projectUpdateService.CheckForUpdatesAsync(gameInstance);
        }

        public void InitializeInstances(IEnumerable<IGameInstance> gameInstances)
        {
            foreach (var instance in gameInstances)
            {
                // The database delegate is optional. When it is present, it is told about each
                // instance just before that instance is initialized.
                _gameInstanceDatabaseDelegate?.OnAnalyzingGameInstance(instance);
                InitializeInstance(instance);
            }
        }

        /// <inheritdoc />
        public bool VerifyOrRemove(IGameInstance gameInstance)
        {
            var game = gameInstance.Game;
            if (game == null)
            {
                _logger.Warn("Failed verifying game instance " + gameInstance.Name + "."
                           + $" Game {gameInstance.GameTypeID} was not found");
                gameInstance.IsValid = false;
            }
            else
            {
                // Validity comes from the detection service checking the install path for this
                // game id. A missing Game marks the instance invalid without calling detection.
                var isValid = _gameDetectionService.IsDetectedInPath(game.Id, gameInstance.InstallPath);

                gameInstance.IsValid = isValid;
                if (isValid)
                {
                    _logger.Info($"Game {game.Name} (Id: {game.Id}) was detected at "
                               + gameInstance.InstallPath);
                }
                else
                {
                    _logger.Info($"Game {game.Name} (Id: {game.Id}) was not detected at "
                               + gameInstance.InstallPath + ".");
                }
            }

            // Repair, and removal if repair fails, is attempted for an empty Guid, a game type
            // unknown to the repository, or an invalid instance. Any other instance returns true
            // untouched.
            if (gameInstance.Guid == Guid.Empty
             || _gameRepository.Get(gameInstance.GameTypeID) == null
             || !gameInstance.IsValid)
            {
                // Repair handles only game type 1, so an instance of any other type that reaches
                // this point is removed and false is returned.
                if (!AttemptInstanceRepair(gameInstance))
                {
                    // Removal is by Guid, so an unrepairable instance with an empty Guid is
                    // removed under Guid.Empty.
                    _gameInstanceRepository.Remove(gameInstance.Guid);
                    _logger.Warn("Game instance " + gameInstance.Name + " was removed because" + "it was detected as invalid");
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc />
        public void RemoveAllOfType<T>() where T : IGameInstance
        {
            foreach (var instance in _gameInstanceRepository.GetAllOfType<T>())
            {
                // Each instance removes itself through its own RemoveFromDatabase rather than
                // through the repository.
                instance.RemoveFromDatabase();
            }
        }

        /// <inheritdoc />
        public void SetInstallPath(IGameInstance gameInstance, string installPath)
        {
            // Nothing happens when the instance rejects the path. A scan starts only for an
            // accepted path on an initialized instance.
            if (!gameInstance.TrySetInstallPath(installPath))
            {
                return;
            }

            if (gameInstance.IsInitialized)
            {
                // The scan call is not awaited, so this method returns without waiting for the
                // scan to finish.
                _gameInstanceScanService.RunFullScanAsync(gameInstance.Guid);
            }
        }

        /// <inheritdoc />
        public void ScanUntrackedModFiles(IGameInstance gameInstance)
        {
            if (HasUntrackedModFiles(gameInstance))
            {
                _gameInstanceScanService.RunFullScanAsync(gameInstance.Guid);
            }
        }

        private bool HasUntrackedModFiles(IGameInstance gameInstance)
        {
            // The analyzer is chosen by the instance's game type. A null analyzer or null Sections
            // means no untracked files are reported.
            var modFileAnalyzer = _gameModFileAnalyzerFactory.Create((GameId)gameInstance.GameTypeID);
            if (modFileAnalyzer is null || gameInstance.Sections is null)
            {
                return false;
            }

            // Tracked paths are normalized with Path.GetFullPath and compared ignoring case, so a
            // relative or differently cased path to the same file still counts as tracked. Mods
            // with no InstalledFilePath add nothing to the set.
            var trackedFilePaths = new HashSet<string>(
                gameInstance.InstalledMods
                    .Select(mod => mod.InstalledFilePath)
                    .Where(filePath => filePath is not null)
                    .Select(Path.GetFullPath),
                StringComparer.OrdinalIgnoreCase);

            // Only top-level files of existing section folders are checked. Any stops at the first
            // file that is untracked and for which the analyzer returns a non-null result, so an
            // untracked file that the analyzer returns null for does not trigger a scan.
            return gameInstance.Sections.Where(section => section.Directory is not null && Directory.Exists(section.Directory.FullName))
                               .SelectMany(section => section.Directory.EnumerateFiles("*.*", SearchOption.TopDirectoryOnly))
                               .Any(file => !trackedFilePaths.Contains(file.FullName) && modFileAnalyzer.Analyze(file.FullName, file.Name) is not null);
        }

        private IEnumerable<ModFilePair> GetInstalledModFilePairs(IEnumerable<AddonInstance> installedMods)
        {
            var installedFileIds = new List<ModFilePair>();
            foreach (var mod in installedMods)
            {
                if (mod.InstalledFile == null)
                {
                    _logger.Error($"InstalledAddon {mod.GetDebugInfo()} has null InstalledFile");
                }
                else
                {
                    // Each pair carries both the mod id and its installed file id, which is the
                    // input GetProjectFilesAsync receives.
                    installedFileIds.Add(new ModFilePair(mod.ModID, mod.InstalledFile.Id));
                }
            }

            return installedFileIds;
        }

        /// <summary>
        /// Tries to point an instance at a corrected install folder and reports whether the
        /// instance is valid afterwards. Any exception thrown along the way is logged and yields
        /// false, and VerifyOrRemove then removes the instance.
        /// </summary>
        private bool AttemptInstanceRepair(IGameInstance instance)
        {
            try
            {
                // 1 is the WoW Id
                const int WorldOfWarcraftGameType = 1;
                if (instance.GameTypeID == WorldOfWarcraftGameType)
                {
                    var gameInstance = (instance as GameInstance<AddonGameInstance, AddonInstance,
                        GameInstanceLocalDatabaseModel<ModInstanceLocalDatabaseModel>>);
                    // installName is the last folder of the current path, and basePath is the
                    // fixed folder name from the code placed under the same parent. For example,
                    // Games/_ptr_ gives installName _ptr_ and a basePath of Games joined with that
                    // fixed name.
                    var installName = new DirectoryInfo(gameInstance.InstallPath).Name;
                    var basePath = Path.Combine(new DirectoryInfo(gameInstance.InstallPath).Parent.FullName, "World of Warcraft");
                    // Each case moves either from a top-level folder down into its subfolder or
                    // from a stray subfolder back under basePath. For the test and beta folders,
                    // the nested subfolder is tried first and basePath is used only if the
                    // instance is still invalid. Unlisted names change nothing and are left to the
                    // validity check below.
                    switch (installName)
                    {
                    case "World of Warcraft":
                        SetInstallPath(instance, Path.Combine(gameInstance.InstallPath, "_retail_"));

                        break;
                    case "World of Warcraft Public Test":
                        SetInstallPath(instance, Path.Combine(gameInstance.InstallPath, "_ptr_"));
                        if (!gameInstance.DetermineIsValid())
                        {
                            SetInstallPath(instance, Path.Combine(basePath, "_ptr_"));
                        }

                        break;
                    case "World of Warcraft Beta":
                        instance.TrySetInstallPath(Path.Combine(gameInstance.InstallPath, "_beta_"));
                        if (!gameInstance.DetermineIsValid())
                        {
                            SetInstallPath(instance, Path.Combine(basePath, "_beta_"));
                        }

                        break;
                    case "_ptr_":
                        SetInstallPath(instance, Path.Combine(basePath, "_ptr_"));

                        break;
                    case "_beta_":
                        SetInstallPath(instance, Path.Combine(basePath, "_beta_"));

                        break;
                    }

                    // Validity is checked again after any path change, and only a valid result is
                    // saved to disk.
                    var isValid = gameInstance.DetermineIsValid();
                    if (isValid)
                    {
                        instance.SaveToDisk();
                    }
                    return isValid;
                }
                // Instances of any other game type are never repaired here.
                return false;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error when attempting to repair game instance folder location at '{instance.InstallPath}'");
                return false;
            }
        }
    }
}
