using Dratavo.Domain.Games;

namespace Dratavo.Domain.Modpacks.Projects
{
    /// <summary>
    /// Service that provides mechanism to enable project in modpack.
    /// </summary>
    public interface IProjectEnablerService
    {
        /// <summary>
        /// Enables project in modpack. Return value tells whether enabling is possible.
        /// </summary>
        bool EnableProject(string modpackId, int projectId);
    }

    /// <summary>
    /// Per-game handler that toggles a project's active state in a modpack; being IGameSpecific
    /// lets a factory pick the right one for each game.
    /// </summary>
    public interface IProjectEnabler : IGameSpecific
    {
        /// <summary>
        /// Enables project by asking the 'other' side to do that. In this case
        /// the other side is Widget.
        /// This side means the launcher.
        /// </summary>
        void ChangeProjectActiveState(string modpackId, string projectInstanceId, bool enable);
    }

    public interface IProjectEnablerFactory
    {
        /// <summary>
        /// Returns the enabler for the given game.
        /// </summary>
        IProjectEnabler Create(GameId gameId);
    }
}
