/*
 * Per-game source of game specifications and project specifications, keyed by GameId.
 */
using Dratavo.Domain.Projects;

namespace Dratavo.Domain.Games.Specifications
{
    public interface IConcreteGameSpecificationsService
    {
        GameId GameId { get; }
        IGameSpecifications GameSpecifications { get; }
        ProjectSpecifications GetProjectSpecifications(Project project);
    }
}
