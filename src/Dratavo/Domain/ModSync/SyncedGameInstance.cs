using System;
using System.Collections.Generic;

namespace Dratavo.Domain.ModSync
{
    /// <summary>
    /// Describes an installed game instance that is registered for sync.
    /// </summary>
    public class SyncedGameInstance
    {
        /// <summary>
        /// Gets the id of the instance.
        /// </summary>
        public int InstanceId { get; set; }

        /// <summary>
        /// Gets the name of the instance.
        /// </summary>
        public string InstanceName { get; set; }

        /// <summary>
        /// Gets the last backup fingerprint associated with this instance.
        /// </summary>
        public long LastBackupFingerprint { get; set; }

        /// <summary>
        /// Gets the last backup screen width associated with this instance.
        /// </summary>
        public long LastBackupScreenWidth { get; set; }

        /// <summary>
        /// Gets the last backup screen height associated with this instance.
        /// </summary>
        public long LastBackupScreenHeight { get; set; }

        /// <summary>
        /// Gets the last back up date of the instance.
        /// </summary>
        public DateTime LastBackupDate { get; set; }

        /// <summary>
        /// Gets the game id to which this instance belongs.
        /// </summary>
        public int GameId { get; set; }

        /// <summary>
        /// Gets a list of computers installed to this instance.
        /// </summary>
        public List<SyncedComputer> Computers { get; set; }

        /// <summary>
        /// Gets the list of addons installed to this instance.
        /// </summary>
        public List<SyncedAddon> Addons { get; set; }
    }
}
