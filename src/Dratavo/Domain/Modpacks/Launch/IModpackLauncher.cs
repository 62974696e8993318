using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;

namespace Dratavo.Domain.Modpacks.Launch
{
    /// <summary>
    /// Launches an application for the selected modpack instance. (This is run per each game ID)
    /// </summary>
    public interface IModpackLauncher : IGameSpecific
    {
        /// <summary>
        /// Launches an application with the selected modpack instance.
        /// </summary>
        void Launch(string modpackId, string gameInstallPath);
    }
}
