using Dratavo.Domain.Games;

namespace Dratavo.Domain.Modpacks.Launch
{
    /// <summary>
    /// Returns the modpack launching service for the corresponding game id.
    /// </summary>
    public interface IModpackLauncherFactory
    {
        /// <summary>
        /// Returns the launcher for the given game; each game has its own.
        /// </summary>
        IModpackLauncher Create(GameId gameId);
    }
}
