/*
 * Looks up the per-game prerequisites implementation by GameId and forwards prerequisite queries
 * and installs to it. The constructor builds the lookup once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dratavo.Domain.Games.Prerequisites
{
    public class GamePrerequisitesService : IGamePrerequisitesService
    {
        private readonly Dictionary<GameId, IConcreteGamePrerequisitesService> _concreteGamePrerequisites;

        public GamePrerequisitesService(IEnumerable<IConcreteGamePrerequisitesService> concreteGamePrerequisitesServices)
        {
            // ToDictionary throws if two implementations share a GameId, so each game has at most
            // one.
            _concreteGamePrerequisites = concreteGamePrerequisitesServices.ToDictionary(item => item.GameId);
        }

        public IEnumerable<int> GetPrerequisites(GameId gameId)
        {
            if (!_concreteGamePrerequisites.TryGetValue(gameId, out var concreteApiFactory))
            {
                // An unknown game yields null rather than an empty sequence, so callers must check
                // for null before enumerating.
                return null;
            }

            return concreteApiFactory.GamePrerequisites;
        }

        public Task InstallPrerequisites(string guid, GameId gameId, Dictionary<GameId, string> prerequisiteExtractedFolder)
        {
            if (!_concreteGamePrerequisites.TryGetValue(gameId, out var concreteApiFactory))
            {
                // An unknown game gets a completed task; otherwise the folder map is passed on
                // unchanged.
                return Task.CompletedTask;
            }

            return concreteApiFactory.InstallPrerequisites(guid, prerequisiteExtractedFolder);
        }
    }
}
