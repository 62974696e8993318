/*
 * Kinds of game file, with explicit values starting at 1.
 */
namespace Dratavo.Domain.Games
{
    public enum GameFileType
    {
        Generic = 1,
        Game = 2,
        Launcher = 3,
        ProfilerLockCheck = 4,
    }
}
