/*
 * Creates the prerequisite detector for one game id.
 */
namespace Dratavo.Domain.Games.Prerequisites
{
    public interface IGamePrerequisiteDetectorFactory
    {
        IGamePrerequisiteDetector Create(GameId gameId);
    }
}
