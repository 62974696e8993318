/*
 * Reports Steam's game folders and the Steam launcher's install path.
 */
using System.Collections.Generic;

namespace Dratavo.Radium.Games.Steam
{
    public interface ISteamService
    {
        IEnumerable<string> GetGameFolders();
        string GetSteamLauncherInstallPath();
    }
}
