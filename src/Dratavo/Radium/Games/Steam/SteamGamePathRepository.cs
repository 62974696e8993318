using System.Collections.Generic;
using Dratavo.Radium.Utilities;

namespace Dratavo.Radium.Games.Steam
{
    /// <summary>
    /// The Steam library folders, to which a path from ISteamGamePathExtractor is relative.
    /// </summary>
    internal class SteamGamePathRepository : ISteamGamePathRepository
    {
        public IEnumerable<string> GetAll()
        {
            return SteamFoldersUtility.GetAllSteamLibraries();
        }
    }
}
