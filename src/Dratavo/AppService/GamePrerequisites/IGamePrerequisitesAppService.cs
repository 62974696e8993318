/*
 * Contract for asking that a game's prerequisites be installed.
 */
using Dratavo.Domain.Games;

namespace Dratavo.AppService.GamePrerequisites
{
    public interface IGamePrerequisitesAppService
    {
        void InstallGamePrerequisites(string guid, GameId gameId);
    }
}
