/*
 * Resolves a specification service per game with a three-step fallback. It tries an injected
 * service keyed by GameId, then IConfiguredGames, then the service registered under
 * GameId.Unknown. Game specifications come straight from the resolved service. Project
 * specifications also fall back to the default when the resolved service returns null.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Projects;

namespace Dratavo.Domain.Games.Specifications
{
    public class GameSpecificationsService : IGameSpecificationsService
    {
        private readonly Dictionary<GameId, IConcreteGameSpecificationsService> _concreteGameSpecificationsService;
        private readonly IConcreteGameSpecificationsService _defaultGameSpecificationsService;
        private readonly IConfiguredGames _configuredGames;

        public GameSpecificationsService(IEnumerable<IConcreteGameSpecificationsService> concreteGameSpecificationsServices, IConfiguredGames configuredGames = null)
        {
            _concreteGameSpecificationsService = concreteGameSpecificationsServices.ToDictionary(item => item.GameId);
            // The indexer throws KeyNotFoundException unless one injected service has
            // GameId.Unknown, so that default must always be registered.
            _defaultGameSpecificationsService = _concreteGameSpecificationsService[GameId.Unknown];
            _configuredGames = configuredGames;
        }

        private IConcreteGameSpecificationsService For(GameId gameId)
        {
            if (_concreteGameSpecificationsService.TryGetValue(gameId, out IConcreteGameSpecificationsService service))
            {
                return service;
            }

            return _configuredGames?.GetSpecificationsService(gameId) ?? _defaultGameSpecificationsService;
        }

        public IGameSpecifications GetGameSpecifications(GameId gameId)
        {
            return For(gameId).GameSpecifications;
        }

        public ProjectSpecifications GetProjectSpecifications(Project project)
        {
            // A null from the game's own service falls back to the default. If the default was
            // what For resolved, it is simply asked a second time.
            return For((GameId)project.GameId).GetProjectSpecifications(project) ??
                   _defaultGameSpecificationsService.GetProjectSpecifications(project);
        }
    }
}
