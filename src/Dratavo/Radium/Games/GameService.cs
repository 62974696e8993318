/*
 * Finds installed games on local drives and registers each find as a game instance, publishing
 * scan start, progress and completion events on the event bus. The public DetectGames,
 * DetectGameByGameIdAsync and DetectGameAsync run their work through the exclusive task scheduler.
 * The quick path tries per-game detectors and detection hints, and the comprehensive path also
 * walks the folders of each drive up to twelve levels deep. Every path shares one
 * CancellationTokenSource field, which the loops read directly, and an IsScanning flag that gates
 * quick scans and StopScan. Found folders pass through ProcessGamePath and AddGameInstance, which
 * reuse an instance matched by install path or by a GUID from a meta file before creating a new
 * one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper.Internal;
using Dratavo;
using Dratavo.Common.IO;
using Dratavo.Common.Threading;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Games.Scan;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Detection;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Settings;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.DesktopService.Features.Mods;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Games.Steam;
using Dratavo.Platform.Adapter.Detection;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Addons.Enumerations;

namespace Dratavo.Radium.Games
{
	public class GameService
	{
		/// <summary>
		/// Static because the static GetExistingGuid logs through it and cannot reach the instance
		/// _logger.
		/// </summary>
		private static readonly LogCategory Logger = new LogCategory("Game Manager");

		private readonly ILogger _logger;
		private readonly IEventBusService _eventBusService;
        private readonly IExclusiveTaskScheduler _exclusiveTaskScheduler;
        /// <summary>
        /// Backing fields for the progress properties. Cleanup code writes them directly, so
        /// resetting them publishes no progress event.
        /// </summary>
        private string _currentDriveLetter;
        private string _currentFolder;
        private string _currentRootFolder;
        private int _currentProgress;
        /// <summary>
        /// Shared by every scan path. DetectGames, SearchFolder and DiscoverGamesFromSearch read
        /// this field at each check instead of a captured token, so whichever source the field
        /// holds at that moment decides whether they stop.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private readonly IGameDetectorFactory _gameDetectorFactory;
        private readonly IGameInstanceService _gameInstanceService;
        private readonly ISteamGamePathRepository _steamGamePathRepository;
        private readonly IGameRepository _gameRepository;
        private readonly IScanFoldersResolver _scanFoldersResolver;
        private readonly IExcludedPathsRepository _excludedPathsRepository;
        private readonly ISteamGamePathExtractor _steamGamePathExtractor;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IGameInstanceScanService _gameInstanceScanService;
        private readonly ISettingsRepository _settingsRepository;
        private readonly DrivesService _drivesService;


        private int _currentDriveNumber;
		/// <summary>
		/// Every setter here publishes a progress event, even when the value does not change.
		/// </summary>
		public int CurrentDriveNumber
		{
			get { return _currentDriveNumber; }
			set
			{
				_currentDriveNumber = value;
				OnScanProgressUpdated();
			}
		}


        private int _currentDriveCount;
		public int CurrentDriveCount
		{
			get { return _currentDriveCount; }
			set
			{
				_currentDriveCount = value;
				OnScanProgressUpdated();
			}
		}

		/// <summary>
		/// MinValue makes the first CurrentFolder assignment always publish.
		/// </summary>
		private DateTime _lastFolderUpdateTimestamp = DateTime.MinValue;


		public string CurrentFolder
		{
			get { return _currentFolder; }

			set
			{
				// The value is stored before the throttle check, so an event raised by another
				// setter still carries the latest folder. With sets at 0, 40, 90 and 130 ms, only
				// the sets at 0 and 130 ms publish, because 40 and 90 fall within 100 ms of the
				// last publish.
				_currentFolder = value;

				var now = DateTime.Now;
				if(now - _lastFolderUpdateTimestamp < TimeSpan.FromMilliseconds(100))
				{
					return;
				}

				_lastFolderUpdateTimestamp = now;
				OnScanProgressUpdated();
			}
		}


        public string CurrentRootFolder
        {
            get { return _currentRootFolder; }
            set
            {
                _currentRootFolder = value; 
                OnScanProgressUpdated();
            }
        }


		public int CurrentProgress
		{
			get { return _currentProgress; }

			set
			{
				_currentProgress = value;
				OnScanProgressUpdated();
			}
		}

		public string CurrentDriveLetter
		{
			get { return _currentDriveLetter; }

			set
			{
				_currentDriveLetter = value;
				OnScanProgressUpdated();
			}
		}

		/// <summary>
		/// Queries the repository on every access, so counts taken after AddGameInstance include
		/// instances that were just created.
		/// </summary>
		private IEnumerable<IGameInstance> GamesInstances => _gameInstanceRepository.GetAll();

		/// <summary>
		/// Set by DetectGamesAsync and by the two async detection methods. The synchronous quick
		/// path never sets it, so two quick scans are not kept apart by this flag.
		/// </summary>
		public bool IsScanning { get; set; }

		public GameService(ILogger logger, IEventBusService eventBusService, IExclusiveTaskScheduler exclusiveTaskScheduler,  IGameDetectorFactory gameDetectorFactory, IGameInstanceService gameInstanceService, ISteamGamePathRepository steamGamePathRepository, IGameRepository gameRepository, IScanFoldersResolver scanFoldersResolver, IExcludedPathsRepository excludedPathsRepository, ISteamGamePathExtractor steamGamePathExtractor, IGameInstanceRepository gameInstanceRepository, IGameInstanceScanService gameInstanceScanService, ISettingsRepository settingsRepository, DrivesService drivesService)
		{
			_logger = logger;
			_eventBusService = eventBusService;
			_exclusiveTaskScheduler = exclusiveTaskScheduler;
            _gameDetectorFactory = gameDetectorFactory;
            _gameInstanceService = gameInstanceService;
            _steamGamePathRepository = steamGamePathRepository;
            _gameRepository = gameRepository;
            _scanFoldersResolver = scanFoldersResolver;
            _excludedPathsRepository = excludedPathsRepository;
            _steamGamePathExtractor = steamGamePathExtractor;
            _gameInstanceRepository = gameInstanceRepository;
            _gameInstanceScanService = gameInstanceScanService;
            _settingsRepository = settingsRepository;
            _drivesService = drivesService;
        }

        /// <summary>
        /// Runs a comprehensive detection on the exclusive scheduler, then initializes enabled
        /// instances that are not yet initialized and starts a full scan for each. A second call
        /// while IsScanning is true returns at once without touching the running scan.
        /// </summary>
        private async void DetectGamesAsync(IEnumerable<StorageDrive> storageDrives)
        {
            if (IsScanning)
                return;

            IsScanning = true;

            // Captured so that the cancellation check, the completion event and the cleanup below
            // all refer to the source this scan started with, even if the field is replaced
            // meanwhile.
            var cancellationTokenSource = _cancellationTokenSource;

            await _exclusiveTaskScheduler.Run(() =>
            {
                DetectGames(isComprehensive: true, storageDrives: storageDrives);

                // A cancelled scan skips initialization of new instances, but the completion event
                // below is still published, with its cancelled flag set.
                if (cancellationTokenSource.IsCancellationRequested)
                    return Task.CompletedTask;

                var gameInstances = _gameInstanceRepository.EnabledGamesInstances;
                var uninitializedInstances = gameInstances.Where(p => p.IsInitialized == false).ToArray();

                if (uninitializedInstances.Any())
                {
                    _gameInstanceService.InitializeInstances(uninitializedInstances);

                    uninitializedInstances.ForAll(instance =>
                    {
                        _gameInstanceScanService.RunFullScanAsync(instance.Guid);
                    });
                }

                return Task.CompletedTask;
            }, cancellationTokenSource.Token);

            // The first argument marks the scan as comprehensive. This is the only completion
            // event for the comprehensive path, because the inner DetectGames publishes one only
            // for quick scans.
            await _eventBusService.Publish(new GamesScanCompletedEvent(true, cancellationTokenSource.IsCancellationRequested));

            // The source is cleared so the next DetectGames call creates a fresh one through its
            // null check. A source that was cancelled would otherwise cancel every
            // later scan at once. A source that other work has since taken over is left alone.
            if (_cancellationTokenSource == cancellationTokenSource)
                _cancellationTokenSource = null;
            IsScanning = false;

            // Reset through the fields so the reset publishes no progress event.
            _currentFolder = null;
            _currentRootFolder = null;
            _currentProgress = 0;
        }

        /// <summary>
        /// Has an effect only while IsScanning is true. The loops see the cancellation at their
        /// next check, so the game detector or folder in progress finishes first.
        /// </summary>
        public void StopScan()
        {
            if (!IsScanning)
                return;

            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Scans the drives to detect games installed on the user's machine. This method can be run in two modes: comprehensive and quick.
        /// The comprehensive one examines every file on every storage drive, which can take significant amount of time; on the contrary, the quick one
        /// relies on a game detection hints specified for each game.
        /// If a non-comprehensive scan is requested while there's a comprehensive scan running, the method silently skips the request to avoid collisions, as the comprehensive
        /// scan already covers all of the quick scanâ€™s needs. However, it's might be better to enforce this logic on the FenlaLia side instead of here.
        /// </summary>
        /// <param name="isComprehensive">
        ///     A flag which controls the behaviour of the method.
        ///     True for a comprehensive scan, false for the quick one.
        ///     False by default.
        /// </param>
        public void DetectGames(bool isComprehensive = false, StorageDriveModel[] storageDriveModels = null)
        {
            // A comprehensive request is not stopped here. If a scan is already running, it
            // reaches DetectGamesAsync, which returns at its own IsScanning check.
            if (!isComprehensive && IsScanning)
            {
                _logger.Info("Skipping a quick game detection while a scan runs");
                return;
            }

            // An existing source is reused, so a comprehensive scan and any work started in
            // between share one cancellation token. The source is replaced when the async path
            // nulls it, when GetOrRefreshCancellationToken runs, or when it is cancelled and idle.
            if (_cancellationTokenSource == null || (_cancellationTokenSource.IsCancellationRequested && !IsScanning))
                _cancellationTokenSource = new CancellationTokenSource();

            // Not awaited, because this method is synchronous.
            _eventBusService.Publish(new GamesScanStartedEvent(isComprehensive));

            var storageDrives = _drivesService.FromStorageDriveModels(storageDriveModels);

            if (!isComprehensive)
            {
                DetectGames(false, storageDrives);
            }
            else
            {
                DetectGamesAsync(storageDrives);
            }
        }

        /// <summary>
        /// Keeps games that have app settings and non-null detection hints. The result is
        /// materialized to an array so that its Length can be logged and DetectGameByHints can rely
        /// on the hints being non-null.
        /// </summary>
        internal static Game[] SelectDetectionGames(IEnumerable<Game> games, ISettingsRepository settingsRepository)
        {
            return CarriedByApp(games, settingsRepository)
                .Where(game => game.GameDetectionHints != null)
                .ToArray();
        }

        /// <summary>
        /// Evaluated lazily. Drops one specific GameId and any game whose GameFiles is null or
        /// empty, since `?.Any() == true` is false in both cases.
        /// </summary>
        internal static IEnumerable<Game> SelectSearchGames(IEnumerable<Game> games, ISettingsRepository settingsRepository)
        {
            return CarriedByApp(games, settingsRepository)
                .Where(game => game.Id != (int)GameId.Minecraft && game.GameFiles?.Any() == true);
        }

        /// <summary>
        /// A game counts as carried only when the settings repository returns non-null settings for
        /// its Id.
        /// </summary>
        private static IEnumerable<Game> CarriedByApp(IEnumerable<Game> games, ISettingsRepository settingsRepository)
        {
            return games.Where(game => settingsRepository.GetGameSettings(game.Id) != null);
        }

        /// <summary>
        /// For each selected game, tries its detector first and falls back to its hints. An
        /// exception is logged for that game and the loop moves on to the next. A folder search
        /// follows when the scan is comprehensive or when no instance exists at all. Comprehensive
        /// searches go twelve levels deep, and the fallback search checks only the resolved root
        /// folders.
        /// </summary>
        internal void DetectGames(bool isComprehensive, IEnumerable<StorageDrive> storageDrives)
		{
            var gamesToScan = SelectDetectionGames(_gameRepository.GamesSupportingAddons, _settingsRepository);

            _logger.Info(
                $"Performing {(isComprehensive ? "comprehensive" : "quick")} game detection for {gamesToScan.Length} games...");

            foreach (var game in gamesToScan)
            {
                // Checked before each game. After a break the search step may still be entered,
                // but DiscoverGamesFromSearch stops at its own first cancellation check.
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                var gameDetector = _gameDetectorFactory.Create((GameId)game.Id);
                try
                {
                    // Matches only a non-null result whose IsDetected is true. A null detector
                    // from the factory, a null result or a negative result all fall through to the
                    // hints.
                    if (gameDetector?.Detect() is { IsDetected: true } result)
                    {
                        AddGameInstance(game, result.Path);
                    }
                    else
                    {
                        DetectGameByHints(game);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Game {game.Name} auto detection has failed.");
                }
            }

            if (!GamesInstances.Any())
            {
                _logger.Info("Game instance count is 0, so we will scan all storage drives for games.");
            }

            // The repository is queried again here, so instances added by the detector loop above
            // can turn off the fallback search.
            if (isComprehensive || !GamesInstances.Any())
            {
                _logger.Info("Discovering games from search...", new
                {
                    isComprehensive, itemCount = GamesInstances.Count()
                });

                try
                {
                    DiscoverGamesFromSearch(isComprehensive, storageDrives);
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Failed to discover game from search!");
                }
            }

            // Cleared through the fields, so no progress event is published.
            _currentFolder = null;
            _currentRootFolder = null;
            _currentProgress = 0;

            // Quick scans publish their own completion event. For comprehensive scans,
            // DetectGamesAsync publishes it after instance initialization.
            if (!isComprehensive)
            {
                _eventBusService.Publish(new GamesScanCompletedEvent(false, false));
            }
        }

        /// <summary>
        /// Checks one game against a user-supplied path. The finally block clears IsScanning and
        /// publishes completion even when DetectGameById throws, for example GameNotFoundException
        /// for an unknown id. The exception then propagates to the caller.
        /// </summary>
        public async Task<DetectGameInstanceResult> DetectGameByGameIdAsync(int gameId, string path)
        {
            // Replaces the shared source. If the previous source is still live, it is cancelled
            // first, which stops any scan that checks it.
            _cancellationTokenSource = GetOrRefreshCancellationToken();

            await _eventBusService.Publish(new GamesScanStartedEvent(false));

            IsScanning = true;

            DetectGameInstanceResult result = null;
            try
            {
                await _exclusiveTaskScheduler.Run(() => { result = DetectGameById(gameId, path); });
            }
            finally
            {
                IsScanning = false;
                await _eventBusService.Publish(
                    new GamesScanCompletedEvent(false, _cancellationTokenSource.IsCancellationRequested));
            }

            return result;
        }

        /// <summary>
        /// Checks run in order: an unknown id throws, a game without settings yields GameNotFound,
        /// and then CheckGamePath decides. On Successful, the path is registered, initialized and
        /// given a full scan. AlreadyExists is returned with a null instance. Any other status
        /// triggers a search of the path's subtree.
        /// </summary>
        private DetectGameInstanceResult DetectGameById(int gameID, string path)
        {
            if (!_gameRepository.TryGet(gameID, out var game))
            {
                _logger.Error($"Failed detecting game {gameID}. Game was not found in the local database");

                throw new GameNotFoundException(gameID);
            }

            if (_settingsRepository.GetGameSettings(gameID) == null)
                return new DetectGameInstanceResult { Status = DetectGameInstanceStatus.GameNotFound };

            IGameInstance gameInstance = null;
            var status = CheckGamePath(game, path);

            if (status == DetectGameInstanceStatus.Successful)
            {
                _logger.Info($"Game {game.Id} - {game.Name} was detected in {path}. Will now process the game");

                gameInstance = ProcessGamePath(game, path);

                if (gameInstance == null)
                {
                    _logger.Error($"Failed processing game {game.Id} - {game.Name}. Game detection failed");

                    status = DetectGameInstanceStatus.Failed;
                }
                else
                {
                    _gameInstanceService.InitializeInstance(gameInstance);
                    _gameInstanceScanService.RunFullScanAsync(gameInstance.Guid);
                }

                return new DetectGameInstanceResult { Instance = gameInstance, Status = status };
            }

            if (status != DetectGameInstanceStatus.AlreadyExists)
            {
                // Snapshot taken before SearchFolder, because SearchFolder creates repository
                // instances through AddGameInstance. An instance found but absent from this
                // snapshot is one that the search itself created.
                var existingGameInstanceIds =
                    GamesInstances.Select(ins => ins.Guid.ToString()).ToArray();

                // Try and find game in path, as some games can be chained, e.g. Steam/WoW contains Retail, PTR and Classic installs in the Games folder.
                var discoveredGames = SearchFolder(new DirectoryInfo(path), 0, 12, new[] { game });
                if (discoveredGames.Any())
                {
                    // There might be multiple games found in provided folder tree
                    var discoveredGamesList = discoveredGames
                        .Where(instance => !existingGameInstanceIds.Contains(instance.Guid.ToString()))
                        .ToList();

                    // we've got some new games to install!
                    if (discoveredGamesList.Any())
                    {
                        _gameInstanceService.InitializeInstances(discoveredGamesList);

                        discoveredGamesList.ForEach(newInstance =>
                        {
                            _gameInstanceScanService.RunFullScanAsync(newInstance.Guid);
                        });

                        status = DetectGameInstanceStatus.Successful;
                        // Only the first new instance is returned. Every other new one has still
                        // been initialized and queued for a full scan.
                        gameInstance = discoveredGamesList.First();
                    }
                    else // none of discovered games are new.
                    {
                        status = DetectGameInstanceStatus.AlreadyExists;
                        gameInstance = discoveredGames.First();
                    }
                }
            }

            return new DetectGameInstanceResult { Instance = gameInstance, Status = status };
        }

        /// <summary>
        /// Tries every addon-supporting game against one path and drops GameNotFound and Failed
        /// results. It returns the first Successful result in repository order. If none succeeded
        /// and nothing remains, it returns GameNotFound. Otherwise it returns the first remaining
        /// result, such as AlreadyExists.
        /// </summary>
        public async Task<DetectGameInstanceResult> DetectGameAsync(string path)
        {
            _cancellationTokenSource = GetOrRefreshCancellationToken();

            await _eventBusService.Publish(new GamesScanStartedEvent(false));

            IsScanning = true;

            var detectGameInstanceResults = new List<DetectGameInstanceResult>();
            try
            {
                await _exclusiveTaskScheduler.Run(() =>
                {
                    // Each DetectGameById call can register instances, so a path that contains
                    // several games registers all of them, even though only one result is
                    // returned.
                    foreach (var game in _gameRepository.GamesSupportingAddons)
                    {
                        var result = DetectGameById(game.Id, path);

                        if (result.Status == DetectGameInstanceStatus.GameNotFound ||
                            result.Status == DetectGameInstanceStatus.Failed)
                            continue;

                        detectGameInstanceResults.Add(result);
                    }
                });
            }
            finally
            {
                IsScanning = false;
                await _eventBusService.Publish(new GamesScanCompletedEvent(false,
                    _cancellationTokenSource.IsCancellationRequested));
            }

            var successful = detectGameInstanceResults.FindAll(r =>
                r.Status == DetectGameInstanceStatus.Successful);

            if (!successful.IsEmpty())
            {
                return successful.First();
            }

            if (detectGameInstanceResults.IsEmpty())
            {
                return new DetectGameInstanceResult { Status = DetectGameInstanceStatus.GameNotFound };
            }

            return detectGameInstanceResults.First();
        }

        /// <summary>
        /// Hints are processed in order. Each hint's failure is caught by ProcessGameDetectionHint,
        /// so one bad hint does not stop the rest.
        /// </summary>
        private void DetectGameByHints(Game game)
        {
            foreach (var hint in game.GameDetectionHints)
            {
                ProcessGameDetectionHint(game, hint);
            }
        }

        /// <summary>
        /// Only the Registry and FilePath hint types are acted on. Other types do nothing.
        /// Exceptions are logged together with the hint.
        /// </summary>
        private void ProcessGameDetectionHint(Game game, GameDetectionHint hint)
		{
			try
			{
				switch (hint.HintType)
				{
                    case GameDetectionHintType.Registry:
						DiscoverGameFromRegistry(game, hint.HintPath, hint.HintKey);
						break;
                    case GameDetectionHintType.FilePath:
                        DiscoverGameFromFilePath(game, hint.HintPath, hint.HintOptions.HasFlag(GameDetectionHintOption.IncludeSubFolders), hint.HintOptions.HasFlag(GameDetectionHintOption.FolderOnly));
                        break;
                }
			}
			catch(Exception e)
			{
				_logger.Error(e, "Failed to process game detection hint!", new { hint });
			}
		}

		/// <summary>
		/// Depth-first walk that returns every instance ProcessGamePath yields in the subtree,
		/// including existing instances matched by path or GUID. It stops early once the shared
		/// source is cancelled.
		/// </summary>
		private IEnumerable<IGameInstance> SearchFolder(DirectoryInfo directory, int currentRecursionlevel, int maxRecursionLevel, IEnumerable<Game> games)
		{
			if (_cancellationTokenSource.IsCancellationRequested)
			{
				return Enumerable.Empty<IGameInstance>();
			}

			// The level is raised before the comparison. With arguments 0 and 12, the start folder
			// is level 1 and children are visited while the level is below 12, so twelve levels
			// are checked. With a maximum of 1, only the start folder itself is checked.
			currentRecursionlevel++;

			if (ShouldSkipFolder(directory))
			{
				return Enumerable.Empty<IGameInstance>();
			}

			var foundGameInstances = new List<IGameInstance>();

			// Goes through the throttled setter, so most folder changes publish nothing.
			CurrentFolder = directory.Name;

			foreach (var game in games)
			{
				var result = ProcessGamePath(game, directory.FullName);
				if (result != null)
				{
					foundGameInstances.Add(result);
				}
			}

            if (currentRecursionlevel < maxRecursionLevel)
            {                
                foreach (var folder in directory.EnumerateDirectories())
                {
                    // A failure inside a child's recursion is logged here and the walk continues
                    // with the next sibling. An exception thrown by the directory enumerator
                    // itself happens outside this try and reaches the caller.
                    try
                    {
                        if (_cancellationTokenSource.IsCancellationRequested)
                        {
                            break;
                        }

                        var result = SearchFolder(folder, currentRecursionlevel, maxRecursionLevel, games);
                        if (!result.IsEmpty())
                        {
                            foundGameInstances.AddRange(result);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, $"An error occurred while looking for installed in games in path '{directory.FullName}'");
                    }
                }
            }

			return foundGameInstances;
		}

		/// <summary>
		/// Skips system folders, reparse points and paths listed as excluded. Skipping reparse
		/// points keeps junctions and links from leading the walk into folders it has already
		/// visited, or into loops.
		/// </summary>
		private bool ShouldSkipFolder(DirectoryInfo directory)
		{
			var attributes = directory.Attributes;
			if((attributes & FileAttributes.System) == FileAttributes.System)
			{
				return true;
			}

			if((attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
			{
				return true;
			}

			if(_excludedPathsRepository.Exists(directory.FullName))
			{
				return true;
			}

			return false;
		}

        /// <summary>
        /// Picks the drives to walk, publishes an initial progress event at index 0, and then walks
        /// each root folder that the resolver returns for each drive. An exception in one folder or
        /// in one drive's resolution is logged, and the scan moves on.
        /// </summary>
        private void DiscoverGamesFromSearch(bool isComprehensive, IEnumerable<StorageDrive> storageDrives)
		{
			int recurse = 1;
			if(isComprehensive)
			{
				recurse = 12;
			}

			// All fixed drives are the default. A non-null storageDrives replaces this list with
			// only the selected entries, so an empty selection scans nothing.
			var drives = DriveInfo.GetDrives().Where(p => p.DriveType == DriveType.Fixed).ToList();
            if(storageDrives != null)
            {
                drives = storageDrives.Where(p => p.IsSelected).Select(c => c.Drive).ToList();
            }

            var games = SelectSearchGames(_gameRepository.GamesSupportingAddons, _settingsRepository);

            var currentDrive = 0;
			var eventArgs = new GameDetectionProgressChangedEventArgs
            {
                currentVolumeLabel = drives.Count > 0 ? drives[0].Name : string.Empty,
                currentVolumeIndex = currentDrive,
                totalVolumeCount = drives.Count,
                progress = 0,
                rootFolder = string.Empty,
                currentFolder = string.Empty
            };

            _eventBusService.Publish(new GamesScanProgressEvent(
                eventArgs.currentVolumeLabel,
                eventArgs.currentVolumeIndex,
                eventArgs.totalVolumeCount,
                eventArgs.progress,
                eventArgs.rootFolder,
                eventArgs.currentFolder));

            CurrentDriveCount = drives.Count;
			foreach(var drive in drives)
			{
				// One-based, and set before the cancellation check, so a cancelled scan still
				// publishes the drive number it stopped at.
				CurrentDriveNumber = currentDrive + 1;

				if(_cancellationTokenSource.IsCancellationRequested)
				{
					return;
				}

				currentDrive++;
				CurrentDriveLetter = drive.Name;
				try
				{
					// An exception from the resolver skips only the current drive.
					var folders = _scanFoldersResolver.Resolve(drive).ToArray();

					var currentFolderIndex = 0d;
					var foldersCount = (double)folders.Length;

					foreach(var folder in folders)
					{
						currentFolderIndex++;
						CurrentRootFolder = folder.Name;
								
						// Percent of root folders started on this drive, and it restarts for each
						// drive. With 4 folders the values are 25, 50, 75 and 100. When a drive
						// has no folders the loop body never runs, so no division by zero happens.
						CurrentProgress = (int)((currentFolderIndex / foldersCount) * 100);

						try
						{
							if(_cancellationTokenSource.IsCancellationRequested)
							{
								break;
							}

                            SearchFolder(folder, 0, recurse, games);
						}
						catch(Exception e)
						{
							_logger.Warn(e, $"An error occurred while looking for installed in games in '{folder.FullName}' path");
						}
					}
				}
				catch(Exception e)
				{
					var message = $"An error occurred while looking for installed in games on the '{drive.Name}' volume.";
					_logger.Warn(e, message);
				}
			}
		}

		/// <summary>
		/// Turns a hint path into a folder and passes it to ProcessGamePath. With searchSubFolders,
		/// each immediate child folder is checked instead of the folder itself, and a folder that
		/// does not exist is skipped silently.
		/// </summary>
		private void DiscoverGameFromFilePath(Game game, string hintPath, bool searchSubFolders, bool folderOnly)
		{
			string resolvedPath = hintPath;
			string[] directories = null;
			if(hintPath.Contains("%"))
			{
				// Forward slashes become backslashes before splitting. Only segments that begin
				// with % are expanded, through FileUtility.GetEnvironmentFolderPath. For example,
				// "%X%/Game" splits into "%X%" and "Game", the first segment is expanded, and the
				// parts are joined with the platform separator. A path without % is used
				// unchanged.
				directories = hintPath.Replace("/", @"\").Split('\\');
				for(int count = 0; count < directories.Length; count++)
				{
					if(directories[count].StartsWith("%"))
					{
						directories[count] = FileUtility.GetEnvironmentFolderPath(directories[count]);
					}
				}

				
				resolvedPath = String.Join(Path.DirectorySeparatorChar.ToString(), directories);
			}

			if(searchSubFolders)
			{
				var searchPath = new DirectoryInfo(resolvedPath);
				if(searchPath.Exists)
				{
					var directoriesFound = searchPath.EnumerateDirectories("*", SearchOption.TopDirectoryOnly);
					foreach(var directory in directoriesFound)
					{
						ProcessGamePath(game, directory.FullName);
					}
				}
			}
			else
			{
				if(folderOnly)
				{
					ProcessGamePath(game, resolvedPath);
				}
				else
				{
					ProcessGamePath(game, resolvedPath);
				}
			}
		}

		private void SearchInSteamFolders(Game game, string hintPath)
		{
			var steamGamePath = _steamGamePathExtractor.GetRelativeGamePath(hintPath);
			if(steamGamePath == null)
			{
				return;
			}

			var steamPaths = _steamGamePathRepository.GetAll();
			foreach(var steamPath in steamPaths)
			{
				var path = Path.GetFullPath(Path.Combine(steamPath, steamGamePath));
				ProcessGamePath(game, path);
			}
		}

		private void DiscoverGameFromRegistry(Game game, string registryPath, string registryKey)
		{
			string foundPath = null;

            if (foundPath == null)
            {
                return;
            }

			if(Directory.Exists(foundPath))
			{
				ProcessGamePath(game, foundPath);
				return;
			}

			if(File.Exists(foundPath))
			{
				var file = new FileInfo(foundPath);

				ProcessGamePath(game, file.Directory.FullName);
				return;
			}
		}

		/// <summary>
		/// Normalizes the path and then checks, in order, that the folder exists, that it is not
		/// excluded, that the game is present, and that no instance is registered. Because of this
		/// order, an excluded or invalid path reports GameNotFound even if an instance already uses
		/// it.
		/// </summary>
		private DetectGameInstanceStatus CheckGamePath(Game game, string path)
		{
			path = FileUtility.GetNormalizedPath(path, true);

			if(!Directory.Exists(path))
			{
				return DetectGameInstanceStatus.DirectoryNotFound;
			}

			if(_excludedPathsRepository.Exists(path))
			{
				return DetectGameInstanceStatus.GameNotFound;
			}

			// A detector result takes precedence. IsValidGamePath is consulted only when there is
			// no detector, or when the detector returns null. A positive detector result passes
			// even if IsValidGamePath would reject the path.
			var detectionResult = _gameDetectorFactory.Create((GameId)game.Id)?.DetectByPath(path);
			if((detectionResult == null && !game.IsValidGamePath(path)) || detectionResult?.IsDetected == false)
			{
				return DetectGameInstanceStatus.GameNotFound;
			}

			if(GetExistingInstallFromPath(path) != null)
			{
				return DetectGameInstanceStatus.AlreadyExists;
			}

			return DetectGameInstanceStatus.Successful;
		}

		/// <summary>
		/// Returns null for a null game, a game without addon support or an invalid path. Otherwise
		/// it returns an existing or newly created instance. Unlike CheckGamePath, it consults
		/// neither the detector nor the excluded-path list.
		/// </summary>
		private IGameInstance ProcessGamePath(Game game, string path)
		{
			if(game == null)
			{
				return null;
			}

			if(!game.SupportsAddons)
			{
				return null;
			}

            if (!game.IsValidGamePath(path))
            {
                return null;
            }

			return AddGameInstance(game, path);
		}

		/// <summary>
		/// The meta file sits inside the install folder. GetExistingGuid reads its whole content as
		/// the instance GUID.
		/// </summary>
		public static string GetMetaFilePath(string installPath)
		{
			return Path.Combine(installPath, ".fenlalia");
		}

		/// <summary>
		/// Expects a normalized path. A case-insensitive path match wins. Otherwise the GUID stored
		/// in the folder's meta file is matched against instances, and a match is relinked to this
		/// path.
		/// </summary>
		public IGameInstance FindExistingInstall(string normalizedPath)
		{
			Guid existingGuid;

			var existingInstance = GetExistingInstallFromPath(normalizedPath);
			if(existingInstance != null)
			{
				return existingInstance;
			}
		
			// No exsiting installs found that match that path, so find instances that match the GUID
			if(Guid.TryParse(GetExistingGuid(normalizedPath), out existingGuid))
			{
				// Only an instance reported as not valid is relinked. If the GUID belongs to a
				// valid instance, this returns null, and AddGameInstance creates a separate
				// instance.
				var gameInstance = GamesInstances.FirstOrDefault(p => (p.Guid == existingGuid) && (!p.IsValid));
				if(gameInstance != null && !gameInstance.InstallPath.Equals(normalizedPath))
				{
					_gameInstanceService.SetInstallPath(gameInstance, normalizedPath);
				}
				
				return gameInstance;
			}

			return null;
		}
		
		/// <summary>
		/// Returns the meta file's full text without trimming, or null when the file does not
		/// exist. The caller's Guid.TryParse decides whether that text is usable.
		/// </summary>
		public static string GetExistingGuid(string normalizedPath)
		{
			string existingGuid = null;

			try
			{
				var metaFilePath = GetMetaFilePath(normalizedPath);
				var metaFile = new FileInfo(metaFilePath);
		
				if(metaFile.Exists)
				{
					using(var streamReader = new StreamReader(metaFilePath))
					{
						existingGuid = streamReader.ReadToEnd();
						return existingGuid;
					}
				}

				return null;	
			}
			catch(Exception e)
			{
				// existingGuid is only assigned right before the return inside the using block, so
				// a read failure normally returns null here.
				Logger.Error(e, "Failed to find existing install from GUID!");
				return existingGuid; 
			}
		}
		
		/// <summary>
		/// Snapshots all six progress properties into one event, which is not awaited. Each setter
		/// calls this separately, so moving to the next drive publishes one event for the number
		/// and another for the letter.
		/// </summary>
		private void OnScanProgressUpdated()
		{
            var eventArgs = new GameDetectionProgressChangedEventArgs
            {
                currentVolumeLabel = CurrentDriveLetter,
                currentVolumeIndex = CurrentDriveNumber,
                totalVolumeCount = CurrentDriveCount,
                rootFolder = CurrentRootFolder,
                currentFolder = CurrentFolder,
                progress = CurrentProgress
            };

            _eventBusService.Publish(new GamesScanProgressEvent(
                eventArgs.currentVolumeLabel,
                eventArgs.currentVolumeIndex,
                eventArgs.totalVolumeCount,
                eventArgs.progress,
                eventArgs.rootFolder,
                eventArgs.currentFolder));
        }

		/// <summary>
		/// Normalizes the path and reuses any instance that FindExistingInstall returns. Otherwise
		/// it creates an instance named after the game.
		/// </summary>
		private IGameInstance AddGameInstance(Game game, string path)
		{
			path = FileUtility.GetNormalizedPath(path, true);

			var existingInstall = FindExistingInstall(path);
			if(existingInstall != null)
			{
				return existingInstall;
			}

            // Counts every instance of the same game type, so the names run "Name", "Name 2",
            // "Name 3": with two existing instances the count is 2 and the new one is named "Name
            // 3".
            var instanceNumber = GamesInstances
                .ToArray()
                .Count(p => p.GameTypeID == game.Id);

            string name = null;
            if(instanceNumber != 0)
            {
                name = game.Name + " " + (instanceNumber + 1);
            }
            else
            {
                name = game.Name;
            }

            return _gameInstanceRepository.CreateForGame(game.Id, name, path);
		}
			
		/// <summary>
		/// The comparison ignores case but not separators or trailing characters, so callers pass
		/// paths already normalized by FileUtility.GetNormalizedPath.
		/// </summary>
		private IGameInstance GetExistingInstallFromPath(string normalizedPath)
		{
			// does this folder already have an instance?
			return GamesInstances.FirstOrDefault(p => String.Equals(p.InstallPath, normalizedPath, StringComparison.InvariantCultureIgnoreCase));
		}
	
        /// <summary>
        /// Always returns a new source, and the caller stores it in the field. A live source is
        /// cancelled and disposed first, which stops any scan that checks it. A null or
        /// already-cancelled source is left untouched.
        /// </summary>
        private CancellationTokenSource GetOrRefreshCancellationToken()
        {
            if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
            {
                // cancel previous token and create new one, only one of these can run at a time
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
            }

            return new CancellationTokenSource();
        }
    }
}
