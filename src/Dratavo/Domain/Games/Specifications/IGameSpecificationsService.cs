/*
 * Gives the specifications for a game id or for a project.
 */
using Dratavo.Domain.Projects;

namespace Dratavo.Domain.Games.Specifications
{
    public interface IGameSpecificationsService
    {
        IGameSpecifications GetGameSpecifications(GameId gameId);
        ProjectSpecifications GetProjectSpecifications(Project project);
    }
}
