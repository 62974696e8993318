/*
 * Per-game lookup of specification, mod-file scanner, prerequisite and install-hook services, plus
 * Forget for a game id. ProjectPrerequisitesService and GameSpecificationsService consult it when
 * their own registrations lack a game.
 */
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Domain.Games
{
    public interface IConfiguredGames
    {
        IConcreteGameSpecificationsService GetSpecificationsService(GameId gameId);
        IGameModFilesScanner GetModFilesScanner(GameId gameId);
        IConcreteProjectPrerequisitesService GetPrerequisitesService(GameId gameId);
        IConcreteProjectInstallOperationHooks GetInstallOperationHooks(GameId gameId);
        void Forget(GameId gameId);
    }
}
