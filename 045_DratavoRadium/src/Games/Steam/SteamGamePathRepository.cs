using System.Collections.Generic;

namespace Dratavo.Radium.Games.Steam
{
    /// <summary>
    /// The folders Steam installs games into (each library's steamapps\common).
    /// </summary>
    public class SteamGamePathRepository : ISteamGamePathRepository
    {
        private readonly ISteamService _steamService;

        public SteamGamePathRepository(ISteamService steamService)
        {
            _steamService = steamService;
        }

        public IEnumerable<string> GetAll() => _steamService.GetGameFolders();
    }
}
