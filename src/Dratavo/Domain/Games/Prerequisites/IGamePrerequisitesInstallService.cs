/*
 * Contracts for game prerequisites: a per-game provider with prerequisite ids and an install step,
 * a dispatcher that picks a provider by GameId, and a synchronous install entry point.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dratavo.Domain.Games.Prerequisites
{
    public interface IConcreteGamePrerequisitesService
    {
        GameId GameId { get; }
        IEnumerable<int> GamePrerequisites { get; set; }
        Task InstallPrerequisites(string guid, Dictionary<GameId, string> prerequisiteExtractedFolder);
    }

    public interface IGamePrerequisitesInstallService
    {
        void InstallGamePrerequisites(string guid, GameId gameId);
    }

    public interface IGamePrerequisitesService
    {
        IEnumerable<int> GetPrerequisites(GameId gameId);
        Task InstallPrerequisites(string guid, GameId gameId, Dictionary<GameId, string> prerequisiteExtractedFolder);
    }
}
