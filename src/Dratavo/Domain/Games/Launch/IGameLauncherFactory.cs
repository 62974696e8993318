/*
 * Creates the launcher for one game id.
 */
namespace Dratavo.Domain.Games.Launch
{
    public interface IGameLauncherFactory
    {
        IGameLauncher Create(GameId gameId);
    }
}
