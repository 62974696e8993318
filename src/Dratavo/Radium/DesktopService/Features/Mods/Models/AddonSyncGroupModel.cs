/*
 * This is a read-only view of a synced game instance shown as a sync group, filled from a
 * SyncedGameInstance in the constructor. The instance id and name become the group id and name.
 * The game id, the last backup fingerprint and the screen width and height are copied unchanged.
 * The last backup date is converted with ToUnix and clamped with Math.Max, so any negative result
 * is reported as 0; for example, -5 becomes 0, while 1000 stays 1000.
 */
using Dratavo.Domain.ModSync;
using Dratavo.Logging;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.DesktopService.Features.Mods.Models
{
    public class AddonSyncGroupModel
    {
        public int GroupId { get; private set; }

        public string GroupName { get; private set; }

        public int GameId { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long LastBackupFingerprint { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long LastBackupScreenWidth { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long LastBackupScreenHeight { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double LastBackupDate { get; private set; }

        public AddonSyncGroupModel(SyncedGameInstance instance)
        {
            GroupId = instance.InstanceId;
            GroupName = instance.InstanceName;
            LastBackupFingerprint = instance.LastBackupFingerprint;
            LastBackupScreenHeight = instance.LastBackupScreenHeight;
            LastBackupScreenWidth = instance.LastBackupScreenWidth;
            LastBackupDate = Math.Max(instance.LastBackupDate.ToUnix(), 0);
            GameId = instance.GameId;
        }


    }
}
