/*
 * Launches a game instance by id. It loads the instance from the repository, refuses one game
 * type, then lets a launcher chosen by the instance's game id perform the launch and report
 * success as a bool.
 */
using System;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Launch;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;

namespace Dratavo.Radium.Games.Services.Implementations
{
    /// <summary>
    /// Service to launch games.
    /// </summary>
    internal class GameLaunchService : IGameLaunchService
    {
        private readonly ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IGameLauncherFactory _gameLauncherFactory;

        public GameLaunchService(ILogger logger, IGameInstanceRepository gameInstanceRepository, IGameLauncherFactory gameLauncherFactory)
        {
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _gameLauncherFactory = gameLauncherFactory;
        }

        public bool LaunchGame(string gameInstanceId)
        {
            if (gameInstanceId == null)
            {
                throw new ArgumentNullException(nameof(gameInstanceId));
            }

            // Nothing here catches exceptions from Get; they reach the caller.
            var gameInstance = _gameInstanceRepository.Get(gameInstanceId);

            // Instances of type 432 are logged and rejected with InvalidOperationException rather
            // than launched.
            if (gameInstance.GameTypeID == 432)
            {
                var message = "Minecraft launch is notsupported by this method. Use the minecraft dedicated launchmethod";
                _logger.Error(message);

                throw new InvalidOperationException(message);
            }

            // The launcher is picked by Game.Id, not GameTypeID, and receives only the instance
            // id.
            var launcher = _gameLauncherFactory.Create((GameId)gameInstance.Game.Id);
            return launcher.Launch(gameInstanceId);
        }
    }
}
