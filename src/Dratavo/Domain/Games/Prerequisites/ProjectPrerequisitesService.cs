/*
 * Routes prerequisite installation to the installer registered for a game. Injected installers are
 * indexed by GameId. A game missing from that index falls back to IConfiguredGames, if one was
 * supplied. When no installer is found at all, the call completes without doing anything.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Domain.Games.Prerequisites
{
    public class ProjectPrerequisitesService : IProjectPrerequisitesService
    {
        private readonly Dictionary<GameId, IConcreteProjectPrerequisitesService> _concreteProjectPrerequisites;
        private readonly IConfiguredGames _configuredGames;

        public ProjectPrerequisitesService(IEnumerable<IConcreteProjectPrerequisitesService> concreteProjectPrerequisitesServices, IConfiguredGames configuredGames = null)
        {
            // ToDictionary throws if two injected installers report the same GameId.
            _concreteProjectPrerequisites = concreteProjectPrerequisitesServices.ToDictionary(item => item.GameId);
            _configuredGames = configuredGames;
        }

        public Task InstallPrerequisites(string guid, GameId gameId, int projectId)
        {
            if (!_concreteProjectPrerequisites.TryGetValue(gameId, out IConcreteProjectPrerequisitesService concreteProjectPrerequisitesService))
            {
                // This is only reached for unregistered games. The null-conditional means an
                // absent IConfiguredGames yields null.
                concreteProjectPrerequisitesService = _configuredGames?.GetPrerequisitesService(gameId);
            }

            if (concreteProjectPrerequisitesService == null)
            {
                return Task.CompletedTask;
            }

            return concreteProjectPrerequisitesService.InstallPrerequisites(guid, projectId);
        }
    }
}
