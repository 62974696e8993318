/*
 * Creates the detector for one game id.
 */
namespace Dratavo.Domain.Games.Detection
{
    public interface IGameDetectorFactory
    {
        IGameDetector Create(GameId gameId);
    }
}
