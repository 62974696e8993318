/*
 * Platform kinds a game build targets, numbered from 1.
 */
namespace Dratavo.Domain.Games
{
    public enum GamePlatformType
    {
        Generic = 1,
        Windows32 = 2,
        Windows64 = 3,
        Windows = 4,
        OSX = 5,
    }
}
