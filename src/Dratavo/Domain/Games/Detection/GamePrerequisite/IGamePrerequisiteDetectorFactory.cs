
/*
 * Returns a prerequisite detector for the game with the given id.
 */
namespace Dratavo.Domain.Games.Detection.GamePrerequisite
{
    public interface IGamePrerequisiteDetectorFactory
    {
        IGamePrerequisiteDetector Create(GameId gameId);
    }
}
