using System.Linq;
using Dratavo.Domain.Mods.Files;

namespace Dratavo.Domain.Mods
{
    /// <summary>
    /// Syncs a game instance's mods folder with its tracked mods.
    /// </summary>
    public interface IGameModSyncService
    {
        /// <summary>
        /// Syncs mods from the game's mod folder.
        /// </summary>
        /// <param name="gameInstanceId">GUID of the game instance.</param>
        /// <param name="gameModsFolder">Path to the game's mods folder.</param>
        /// <param name="shouldUnzipMods">If the mod file should be unzipped before putting them in mods folder.</param>
        void SyncGameMods(string gameInstanceId, string gameModsFolder, bool shouldUnzipMods);
    }
}
