/*
 * Keeps a cached list of synced game instances from the addon service client, along with this
 * machine's computer ID, and wraps the sync group and save calls. UpdateCacheAsync allows one
 * refresh per ten seconds unless forced, and returns the pending refresh when one is still
 * running. It stores each refresh task in a static field so that later callers get that same task.
 * Every operation sets IsBusy for its duration and clears it in a finally block, and the delegate
 * hears only real changes. Exceptions are logged and turned into UnknownException statuses instead
 * of reaching callers.
 */
using Dratavo.Extensions;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.ModSync;
using Dratavo.Common;
using Dratavo.Common.Threading;

namespace Dratavo.Radium.AddonSync
{
    /// <summary>
    /// Class used for managing Addon Syncing
    /// </summary>
    public class SyncManager : ISyncManager
    {
        /// <summary>
        /// Receives IsBusyChanged notifications; it may be null, which the null-conditional call
        /// allows.
        /// </summary>
        private readonly ISyncManagerDelegate _delegate;

        /// <summary>
        /// Timeout (10 seconds) for refreshing the sync group cache
        /// </summary>
        public static readonly int UpdateCacheTimeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds;

        /// <summary>
        /// Stays null until SetInstance is called, so Instance returns null before then.
        /// </summary>
        private static SyncManager _instance;

        /// <summary>
        /// Singleton
        /// </summary>
        public static SyncManager Instance
        {
            get
            {
                return _instance;
            }
        }

        public static void SetInstance(SyncManager syncManager)
        {
            _instance = syncManager;
        }

        private static readonly LogCategory Logger = new LogCategory("AddonSyncManager");

        private ExclusiveTaskScheduler _exclusiveTaskScheduler = new ExclusiveTaskScheduler();

        /// <summary>
        /// Static, so all SyncManager objects share it. It starts completed, so the first call is
        /// not treated as a refresh in progress.
        /// </summary>
        private static Task _isBusyTask = TaskEx.CompletedTask;

        [NonSerialized]
        private DateTime mCacheDate = DateTime.MinValue;

        

        public SyncManager(ISyncManagerDelegate delegate_)
        {
            _delegate = delegate_;
        }

        private List<SyncedGameInstance> mSyncedGameInstances;
        /// <summary>
        /// Lazily creates an empty list, so after ResetCache or before any refresh readers get an
        /// empty list, never null.
        /// </summary>
        public List<SyncedGameInstance> SyncedGameInstances => mSyncedGameInstances ?? (mSyncedGameInstances = new List<SyncedGameInstance>());

        /// <summary>
        /// Indicate whether the Sync Manager is busy. This is important as many API calls need to be queued
        /// </summary>
        private bool _isBusy;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                // Notifies only on an actual change: setting true twice raises one IsBusyChanged
                // call.
                if (_isBusy != value)
                {
                    _isBusy = value;
                    _delegate?.IsBusyChanged(_isBusy);
                }
            }
        }

        #region Public functions

        /// <summary>
        /// Stays 0 until a refresh finds this machine in a group.
        /// </summary>
        private int mComputerID;
        public int ComputerID => mComputerID;

        /// <summary>
        /// Clears the timestamp, so the next unforced UpdateCacheAsync passes the ten-second check.
        /// </summary>
        public void ResetCache()
        {
            mSyncedGameInstances = null;
            mComputerID = 0;
            mCacheDate = DateTime.MinValue;
        }

        /// <summary>
        /// Update the Addon sync group cache
        /// </summary>
        public Task UpdateCacheAsync(bool forceUpdate)
        {
            if (!forceUpdate)
            {
                // Example: a refresh finished 7 seconds ago gives 7 < 10, so the last refresh task
                // is returned and no new call is made.
                if ((DateTime.UtcNow - mCacheDate).TotalSeconds < 10)
                {
                    Logger.Info("Sync groups cache was updated less then 10 seconds ago. Aborting update request");
                    return _isBusyTask;
                }
            }

            // A forced call skips both checks and starts another run even while one is pending;
            // _isBusyTask then points to the newer task.
            if (!_isBusyTask.IsCompleted && !forceUpdate)
            {
                Logger.Info("Sync groups cache update is in progress. Aborting update request");
                return _isBusyTask;
            }

            // The field is assigned before returning, so concurrent unforced callers see this task
            // and wait on it.
            return _isBusyTask = _exclusiveTaskScheduler.Run(async () =>
            {
                try
                {
                    IsBusy = true;

                    // Returning here leaves mCacheDate unchanged, so the next call tries again
                    // instead of being throttled.
                    if (!BadServiceLocator.Instance.AddonServiceClient.HasAuthToken)
                    {
                        Logger.Info("No auth token. Aborting sync groups cache update");
                        return;
                    }

                    IEnumerable<SyncedGameInstance> result = await BadServiceLocator.Instance.AddonServiceClient.GetSyncProfileAsync();
                    // On a null result the old list and timestamp are kept.
                    if (result != null)
                    {
                        Logger.Info($"Got sync profile Successfully. Got {result.Count()} sync game instances");

                        mSyncedGameInstances = result.ToList();
                        mCacheDate = DateTime.UtcNow;

                        //Find the Game Instances under the current device.
                        var gameInstanceGroups = mSyncedGameInstances.Where(p => p.Computers.Exists(q => q.ComputerName == Environment.MachineName));

                        // Takes the entry from the first group containing this machine; if none
                        // matches, mComputerID keeps its previous value.
                        SyncedComputer computer = gameInstanceGroups.Select(p => p.Computers.FirstOrDefault(q => q.ComputerName == Environment.MachineName)).FirstOrDefault();
                        if (computer != null)
                        {
                            // The cache date is set when the list is replaced, so the ten-second
                            // guard applies whether or not this machine is found.
                            mComputerID = computer.ComputerId;
                        }
                    }
                    else
                    {
                        Logger.Warn("Get Sync profile operation failed.");
                    }
                }
                catch (Exception ex)
                {
                    // The exception is swallowed, so the returned task completes normally and
                    // awaiters never see the failure.
                    Logger.Error(ex, "Failed updating sync profile cache");
                }
                finally
                {
                    IsBusy = false;
                }
            });       
        }

        /// <summary>
        /// Builds a new list on every call; it is empty when no instance has that game ID or the
        /// cache is not loaded.
        /// </summary>
        public List<SyncedGameInstance> GetSyncedGameInstancesByGame(int gameID)
        {
            return SyncedGameInstances.Where(p => p.GameId == gameID).ToList();
        }

        /// <summary>
        /// Returns the first instance with the given ID, or null when none matches.
        /// </summary>
        public SyncedGameInstance GetSyncedGameInstance(int id)
        {
            return SyncedGameInstances.FirstOrDefault(p => p.InstanceId == id);
        }

        /// <summary>
        /// A null service result and an exception both become a result with UnknownException, so
        /// callers never receive null.
        /// </summary>
        public async Task<CreateSyncGroupResult> CreateGroupAsync(string instanceName, int gameId, string computerName, string instanceGuid, string instanceLabel)
        {
            try
            {
                IsBusy = true;
                CreateSyncGroupResult result = await BadServiceLocator.Instance.AddonServiceClient.CreateSyncGroupAsync(instanceName, gameId, computerName, instanceGuid, instanceLabel);
                return result ?? new CreateSyncGroupResult() { Status = CreateSyncGroupStatus.UnknownException };
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "CreateGroup failed");
                return new CreateSyncGroupResult() { Status = CreateSyncGroupStatus.UnknownException };
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The service's status is returned as is; only exceptions are mapped to UnknownException.
        /// </summary>
        public async Task<JoinSyncGroupStatus> JoinGroupAsync(int instanceID, string computerName, string instanceGUID, string instanceLabel)
        {
            try
            {
                IsBusy = true;
                return await BadServiceLocator.Instance.AddonServiceClient.JoinSyncGroupAsync(instanceID, computerName, instanceGUID, instanceLabel);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "JoinGroup failed");
                return JoinSyncGroupStatus.UnknownException;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task<LeaveSyncGroupStatus> LeaveGroupAsync(int instanceId, int computerId, string instanceGuid)
        {
            try
            {
                IsBusy = true;
                return await BadServiceLocator.Instance.AddonServiceClient.LeaveSyncGroupAsync(instanceId, computerId, instanceGuid);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "LeaveGroup failed!");
                return LeaveSyncGroupStatus.UnknownException;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task<SaveSyncSnapshotStatus> SaveSnapshotAsync(int instanceId, IEnumerable<AddonInstance> addons)
        {
            // This projection runs outside the try, so a null addons argument or an addon with a
            // null InstalledFile throws to the caller before IsBusy is set.
            List<SyncedAddon> syncedAddons = addons.Select((AddonInstance m) => new SyncedAddon(m.ModID, m.InstalledFile.Id)).ToList();

            try
            {
                IsBusy = true;
                var result = await BadServiceLocator.Instance.AddonServiceClient.SaveSyncSnapshotAsync(instanceId, syncedAddons);
                
                // A null result makes this throw, which the catch turns into UnknownException.
                return result.Response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SaveSnapshot failed!");
                return SaveSyncSnapshotStatus.UnknownException;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The transaction list is passed to the service unchanged.
        /// </summary>
        public async Task<SaveSyncTransactionsStatus> SaveTransactionsAsync(int instanceId, List<SyncTransaction> transactions)
        {
            try
            {
                IsBusy = true;
                var result = await BadServiceLocator.Instance.AddonServiceClient.SaveSyncTransactionsAsync(instanceId, transactions);
                // A null result is reported as UnknownException through the catch, as in SaveSnapshotAsync.
                return result.Response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SaveTransactions failed!");
                return SaveSyncTransactionsStatus.UnknownException;
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}
