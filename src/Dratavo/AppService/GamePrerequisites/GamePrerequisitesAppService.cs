/*
 * Passes requests to install a game's prerequisites straight to the domain install service that
 * the constructor receives.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;

namespace Dratavo.AppService.GamePrerequisites
{
    internal class GamePrerequisitesAppService : IGamePrerequisitesAppService
    {
        private readonly IGamePrerequisitesInstallService _gamePrerequisitesInstallService;

        public GamePrerequisitesAppService(IGamePrerequisitesInstallService gamePrerequisitesInstallService)
        {
            _gamePrerequisitesInstallService = gamePrerequisitesInstallService;
        }

        public void InstallGamePrerequisites(string guid, GameId gameId)
        {
            // Both arguments go through unchecked and nothing is caught here, so any exception
            // from the install service reaches the caller.
            this._gamePrerequisitesInstallService.InstallGamePrerequisites(guid, gameId);
        }
    }
}
