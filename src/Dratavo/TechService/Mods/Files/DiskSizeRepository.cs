/*
 * Keeps two in-memory running byte totals per game, one for already-installed size and one for
 * total installed size, which callers add to, read and reset independently. Only the two game ids
 * seeded in the constructor have entries to start with.
 */
using System.Collections.Generic;

using Dratavo.Domain.Analytics;

namespace Dratavo.TechService.Mods.Files
{
    public class DiskSizeRepository : IDiskSizeRepository
    {
        private const int WorldOfWarcraftGameId = 1;
        private const int MinecraftGameId = 432;

        public DiskSizeRepository()
        {
            _alreadyInstalledModsDiskSize = new Dictionary<int, long>()
            {
                { WorldOfWarcraftGameId, 0L },
                { MinecraftGameId, 0L }
            };
            _totalInstalledModsDiskSize = new Dictionary<int, long>()
            {
                { WorldOfWarcraftGameId, 0L },
                { MinecraftGameId, 0L }
            };
        }

        private readonly Dictionary<int, long> _alreadyInstalledModsDiskSize;
        private readonly Dictionary<int, long> _totalInstalledModsDiskSize;

        /// <summary>
        /// Reading or adding for a game id other than the two seeded ones throws
        /// KeyNotFoundException, since += reads the entry first; a reset for such an id instead
        /// creates it with zero.
        /// </summary>
        public long GetAlreadyInstalledModDiskSize(int gameId) => _alreadyInstalledModsDiskSize[gameId];

        public void AddToAlreadyInstalledModDiskSize(int gameId, long size) => _alreadyInstalledModsDiskSize[gameId] += size;

        public void ResetAlreadyInstalledModDiskSize(int gameId) => _alreadyInstalledModsDiskSize[gameId] = 0L;

        public long GetTotalInstalledModDiskSize(int gameId) => _totalInstalledModsDiskSize[gameId];

        public void AddToTotalInstalledModDiskSize(int gameId, long size) => _totalInstalledModsDiskSize[gameId] += size;

        public void ResetTotalInstalledModDiskSize(int gameId) => _totalInstalledModsDiskSize[gameId] = 0L;
    }
}
