/*
 * Per-game launcher that takes an instance id and returns success.
 */
namespace Dratavo.Domain.Games.Launch
{
    public interface IGameLauncher : IGameSpecific
    {
        bool Launch(string gameInstanceId);
    }
}
