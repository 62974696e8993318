/*
 * Loads and prepares stored game instances at startup. The repository is first initialized with
 * the priority settings and database delegate. Each instance from GetAll then goes through
 * ForEachAsync with a value of 5, where it is verified, announced to the delegate and initialized.
 * Instances that are not Minecraft get an update check while online. Failures are logged per
 * instance, so one bad instance does not stop the others or fail the method.
 */
using Dratavo.Domain.Settings.Global;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Games;
using Dratavo.Radium.Games.Instance;
using Dratavo.Domain.Projects;
using System.Diagnostics;
using System.Threading.Tasks;
using Dratavo.Server.Communication.Networking;
using Dratavo.Common.Extensions;
using System.Linq;

namespace Dratavo.Plugin.App.Services
{
    internal class GameInstanceInitializationService : IGameInstanceInitializationService
    {
        /// <summary>
        /// Game type ID this class treats as Minecraft; instances with it skip the update check
        /// below.
        /// </summary>
        private const int MinecraftGameTypeId = 432;

        private readonly ILogger _logger;
        private readonly IGameInstanceDatabaseDelegate _gameInstanceDatabaseDelegate;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly IGameInstanceService _gameInstanceService;
        private readonly INetworkManager _networkManager;

        public GameInstanceInitializationService(
            ILogger logger,
            IGameInstanceDatabaseDelegate gameInstanceDatabaseDelegate,
            IGameInstanceRepository gameInstanceRepository,
            IProjectRepository projectRepository,
            IGameInstanceService gameInstanceService,
            INetworkManager networkManager)
        {
            _logger = logger;
            _gameInstanceDatabaseDelegate = gameInstanceDatabaseDelegate;
            _gameInstanceRepository = gameInstanceRepository;
            _projectRepository = projectRepository;
            _gameInstanceService = gameInstanceService;
            _networkManager = networkManager;
        }

        /// <summary>
        /// The repository is initialized with the priority settings and delegate before GetAll is
        /// enumerated.
        /// </summary>
        public async Task InitializeAsync(Domain.Settings.Global.PrioritySettings prioritySettings)
        {
            var sw = Stopwatch.StartNew();
            _logger.Info("Initializing game instances.");

            _gameInstanceRepository.Initialize(prioritySettings, _gameInstanceDatabaseDelegate);

            //Initialize game instances in batches of five to not block indefinitely in case of large numbers of game instances
            await _gameInstanceRepository.GetAll()
                .ForEachAsync(async gameInstance =>
                {
                    // Each instance's exception is caught and logged inside the callback, so the
                    // remaining instances still run and InitializeAsync completes normally.
                    try
                    {
                        await InitializeGameInstanceAsync(gameInstance);
                    }
                    catch (System.Exception e)
                    {
                        _logger.Error(e, $"An error occurred while initializing game instance {gameInstance.Name}. Operation failed.");
                    }
                }, 5);

            _logger.Info($"Game instances initialization completed. Operation took {sw.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// Instances that fail VerifyOrRemove are removed and skipped entirely: no delegate
        /// notifications, no initialization and no update check.
        /// </summary>
        private async Task InitializeGameInstanceAsync(IGameInstance gameInstance)
        {
            if (!_gameInstanceService.VerifyOrRemove(gameInstance))
            {
                _logger.Warn($"Game instance {gameInstance.Name} was not verified and was removed from the game instances database.");
                return;
            }

            // The delegate is null-checked, so a null delegate skips both notifications. When
            // present, "detected" is reported before "analyzing", and both before the instance is
            // initialized.
            _gameInstanceDatabaseDelegate?.OnGameInstanceDetected(gameInstance);
            _gameInstanceDatabaseDelegate?.OnAnalyzingGameInstance(gameInstance);
            _gameInstanceService.InitializeInstance(gameInstance);

            // Initialize update service for instance addons
            if (gameInstance.GameTypeID != MinecraftGameTypeId && _networkManager.IsOnline)
            {
                // Reached only for instances that are not Minecraft while the network manager
                // reports online; an offline start skips update checks for this run.
                await _gameInstanceService.CheckForUpdatesAsync(gameInstance);
            }
            
            _logger.Info($"Initialized game {gameInstance.Name} instance");
        }
    }
}
