/*
 * Outcome of locating a game on disk. A null or empty path means not detected, so NotDetected()
 * and new GameDetectionResult("") behave the same.
 */
namespace Dratavo.Domain.Games.Detection
{
    public class GameDetectionResult
    {
        public GameDetectionResult(string path)
        {
            Path = path;
        }

        public static GameDetectionResult NotDetected()
        {
            return new GameDetectionResult(null);
        }

        public string Path { get; }

        public bool IsDetected => !string.IsNullOrEmpty(Path);
    }
}
