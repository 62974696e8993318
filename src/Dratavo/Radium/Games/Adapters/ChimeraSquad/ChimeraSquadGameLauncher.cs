/*
 * Launches a game instance by ID: it fetches the instance from the repository, lets the config
 * service rewrite that instance's mod settings, and then starts the game. The GameId property ties
 * this launcher to a single game.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Launch;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Games.Adapters.ChimeraSquad.Config;

namespace Dratavo.Radium.Games.Adapters.ChimeraSquad
{
    internal class ChimeraSquadGameLauncher : IGameLauncher, IGameSpecific
    {
        public Dratavo.Domain.Games.GameId GameId => (Dratavo.Domain.Games.GameId)76592;
        public Dratavo.Radium.Games.Instance.IGameInstanceRepository _gameInstanceRepository { get; }
        private readonly IChimeraSquadConfigService _chimeraSquadConfigService;

        public ChimeraSquadGameLauncher(
            IGameInstanceRepository gameInstanceRepository,
            IChimeraSquadConfigService chimeraSquadConfigService)
        {
            _gameInstanceRepository = gameInstanceRepository;
            _chimeraSquadConfigService = chimeraSquadConfigService;
        }

        public bool Launch(string gameInstanceId)
        {
            var gameInstance = _gameInstanceRepository.Get(gameInstanceId);
            // Configuration runs before LaunchGame, so the config file already holds the current
            // installed-mod list when the game starts.
            _chimeraSquadConfigService.Configure(gameInstance);
            return gameInstance.LaunchGame();
        }
    }
}
