/*
 * Says whether a detection hint is read from the registry or from a file path.
 */
namespace Dratavo.Domain.Games
{
    public enum GameDetectionHintType
    {
        Registry = 1,
        FilePath = 2
    }
}
