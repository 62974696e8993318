/*
 * Holds the folders that prerequisite files were unzipped to, keyed by GameId. The dictionary is
 * set once in the constructor and has only a private setter.
 */
using Dratavo.Domain.Games;
using System.Collections.Generic;

namespace Dratavo.Radium.InstallManagement
{
    public class GamePrerequisitesInstallCompletedEventArgs
    {
        public Dictionary<GameId, string> UnzippedFolders { get; private set; }

        public GamePrerequisitesInstallCompletedEventArgs(Dictionary<GameId, string> unzippedFolders)
        {
            UnzippedFolders = unzippedFolders;
        }
    }
}
