/*
 * Per-game detector that either searches on its own or checks a given path.
 */
namespace Dratavo.Domain.Games.Detection
{
    public interface IGameDetector : IGameSpecific
    {
        GameDetectionResult Detect();
        GameDetectionResult DetectByPath(string path);
    }
}
