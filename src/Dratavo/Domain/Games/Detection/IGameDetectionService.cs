/*
 * Answers whether a game id is found at a given path.
 */
namespace Dratavo.Domain.Games.Detection
{
    public interface IGameDetectionService
    {
        bool IsDetectedInPath(int gameId, string path);
    }
}
