using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Domain.Games
{
    /// <summary>
    /// Per-game lookup of the services for one game: specifications, mod file scanning,
    /// prerequisites and install hooks. Each getter takes a GameId and returns that game's own
    /// implementation, so callers never choose the concrete service themselves.
    /// </summary>
    public interface IManifestGames
    {
        /// <summary>
        /// A special interface that can gather additional information about a specific game.
        /// </summary>
        IConcreteGameSpecificationsService GetSpecificationsService(GameId gameId);

        /// <summary>
        /// Gets a service that can scan the users game's mod directory.
        /// </summary>
        IGameModFilesScanner GetModFilesScanner(GameId gameId);

        /// <summary>
        /// Gets a service that determines a games prerequisites.
        /// </summary>
        IConcreteProjectPrerequisitesService GetPrerequisitesService(GameId gameId);

        /// <summary>
        /// Gets a service that can install or uninstall a project.
        /// </summary>
        IConcreteProjectInstallOperationHooks GetInstallOperationHooks(GameId gameId);
    }
}
