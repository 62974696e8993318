/*
 * Declares the contract for addon sync management: a cached list of synced game instances with
 * this machine's computer ID, a busy flag, cache refresh and reset, and asynchronous calls to
 * create, join and leave sync groups and to save snapshots and transactions. Each group and save
 * call returns a status value.
 */
using Dratavo.Domain.ModSync;
using Dratavo.Radium.Addons;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Radium.AddonSync
{
    public interface ISyncManager
    {
        int ComputerID { get;  }
        List<SyncedGameInstance> SyncedGameInstances { get; }
        bool IsBusy { get; set; }
        Task UpdateCacheAsync(bool force);
        void ResetCache();
        List<SyncedGameInstance> GetSyncedGameInstancesByGame(int gameID);
        Task<CreateSyncGroupResult> CreateGroupAsync(string instanceName, int gameId, string computerName, string instanceGuid, string instanceLabel);
        Task<JoinSyncGroupStatus> JoinGroupAsync(int instanceID, string computerName, string instanceGUID, string instanceLabel);
        Task<LeaveSyncGroupStatus> LeaveGroupAsync(int instanceId, int computerId, string instanceGuid);
        Task<SaveSyncSnapshotStatus> SaveSnapshotAsync(int instanceId, IEnumerable<AddonInstance> addons);
        Task<SaveSyncTransactionsStatus> SaveTransactionsAsync(int instanceId, List<SyncTransaction> transactions);
    }
}
