/*
 * Launches a game instance by its string id and reports success.
 */
namespace Dratavo.Domain.Games.Launch
{
    public interface IGameLaunchService
    {
        bool LaunchGame(string gameInstanceId);
    }
}
