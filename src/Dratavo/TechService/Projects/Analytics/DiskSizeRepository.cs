/*
 * Keeps two in-memory running byte totals per game, one for mods already installed and one for all
 * installed mods, with both maps seeded at zero for the same two game ids. Callers add sizes, read
 * them back and reset them by game id. Nothing is persisted, so all totals start at zero with each
 * new instance.
 */
using Dratavo.Domain.Analytics;
using System.Collections.Generic;

namespace Dratavo.TechService.Projects.Analytics
{
    public class DiskSizeRepository : IDiskSizeRepository
    {
        private const int WowGameId = 1;
        private const int MinecraftGameId = 432;

        /// <summary>
        /// Only keys present here can be read or added to. A get or add for any other game id
        /// throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<int, long> _alreadyInstalledModsDiskSize;
        private readonly Dictionary<int, long> _totalInstalledModsDiskSize;

        public DiskSizeRepository()
        {
            _alreadyInstalledModsDiskSize = new Dictionary<int, long>
            {
                { WowGameId, 0 },
                { MinecraftGameId, 0 }
            };

            _totalInstalledModsDiskSize = new Dictionary<int, long>
            {
                { WowGameId, 0 },
                { MinecraftGameId, 0 }
            };
        }

        public long GetAlreadyInstalledModDiskSize(int gameId)
        {
            return _alreadyInstalledModsDiskSize[gameId];
        }

        public void AddToAlreadyInstalledModDiskSize(int gameId, long size)
        {
            // The compound assignment reads the current value first, so an unseeded game id throws
            // here instead of starting a new total.
            _alreadyInstalledModsDiskSize[gameId] += size;
        }

        public void ResetAlreadyInstalledModDiskSize(int gameId)
        {
            // The indexer setter inserts missing keys, so resetting an unseeded game id creates it
            // and makes later get and add calls succeed.
            _alreadyInstalledModsDiskSize[gameId] = 0;
        }

        public long GetTotalInstalledModDiskSize(int gameId)
        {
            return _totalInstalledModsDiskSize[gameId];
        }

        public void AddToTotalInstalledModDiskSize(int gameId, long size)
        {
            _totalInstalledModsDiskSize[gameId] += size;
        }

        public void ResetTotalInstalledModDiskSize(int gameId)
        {
            _totalInstalledModsDiskSize[gameId] = 0;
        }
    }
}
