using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Radium.Utilities;

namespace Dratavo.Radium.Games.Steam
{
    /// <summary>
    /// Steam's install folder and its libraries' game folders (steamapps\common), as
    /// SteamFoldersUtility reads them from the registry and libraryfolders.vdf. Where Steam is not
    /// found both are empty.
    /// </summary>
    internal class SteamService : ISteamService
    {
        public IEnumerable<string> GetGameFolders()
        {
            return SteamFoldersUtility.GetAllSteamLibraries().Select(library => Path.Combine(library, "steamapps", "common")).ToList();
        }

        public string GetSteamLauncherInstallPath()
        {
            // The install folder is the first library SteamFoldersUtility lists.
            return SteamFoldersUtility.GetAllSteamLibraries().FirstOrDefault();
        }
    }
}
