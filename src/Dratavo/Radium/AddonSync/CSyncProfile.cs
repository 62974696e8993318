/*
 * Links one local game instance to a server-side sync group and keeps the two in step through
 * SyncManager. The stored group ID is checked on every read of SyncedGameInstance; if it is stale,
 * it is cleared and a matching group is looked for again, and readiness checks, events and backups
 * all read through that getter. Create, join and leave call the server, refresh SyncManager's
 * cache, set or clear the ID, and raise a SyncSettingsChanged event on the game instance. Local
 * add-on changes are queued as transactions under a lock and flushed in batches.
 * ApplySnapshotAsync reconciles installed add-ons against the group's list only when no
 * transactions are queued.
 */
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Domain.ModSync;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Core;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dratavo.Radium.AddonSync
{
    /// <summary>
    /// Only fields marked JsonProperty are serialized, so the transaction queue, the cached game
    /// instance and the busy flags exist only in memory and are reset by Initialize from the
    /// constructors.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [JsonObject(MemberSerialization.OptIn)]
    public class CSyncProfile : ISyncProfile
    {
        /// <summary>
        /// Pending add-on changes waiting to be sent; additions and the drain in
        /// SaveTransactionsAsync take _transactionLock.
        /// </summary>
        private List<SyncTransaction> _transactions;
        /// <summary>
        /// Cached repository lookup, filled on the first successful lookup by GUID and then reused.
        /// </summary>
        private IGameInstance _gameInstance;
        /// <summary>
        /// True while a batch is being sent, so an overlapping SaveTransactionsAsync call returns
        /// Success without sending anything.
        /// </summary>
        private bool _isSavingTransactions;
        /// <summary>
        /// Nullable; the getter treats null as idle.
        /// </summary>
        private bool? _isBackupIdle;

        [JsonProperty("PreferenceEnabled")]
        private bool _preferenceEnabled;

        [JsonProperty("GameInstanceGuid")]
        private Guid _gameInstanceGuid;

        /// <summary>
        /// Server group instance ID; 0 means not linked. It is set by create, join or rediscovery
        /// and reset to 0 on leave or when the SyncedGameInstance check fails.
        /// </summary>
        [JsonProperty("SyncProfileID")]
        private int _syncProfileID;

        [JsonProperty("SavedVariablesProfile")]
        private AddOnSettingsProfile _savedVariablesProfile;

        /// <summary>
        /// Guards _transactions in SaveTransaction and in the drain and requeue steps of
        /// SaveTransactionsAsync.
        /// </summary>
        private readonly SmartLock _transactionLock = new SmartLock("TransactionLock", -1);
        private static readonly LogCategory Logger = new LogCategory("AddonSyncManager");

        #region Profile

        /// <summary>
        /// Built on demand only once the profile is linked (ID &gt; 0), so it stays null while
        /// unlinked unless one was deserialized. Create and join null the field so the next read
        /// rebuilds it with the new ID.
        /// </summary>
        public AddOnSettingsProfile AddonSettingsProfile
        {
            get 
            {
                if (_syncProfileID > 0 && _savedVariablesProfile == null)
                {
                    _savedVariablesProfile = new AddOnSettingsProfile(_gameInstanceGuid, _syncProfileID);
                }

                return _savedVariablesProfile;
            }
        }

        public Guid GameInstanceGuid
        {
            get { return _gameInstanceGuid; }
            set { _gameInstanceGuid = value; }
        }

        #endregion

        #region Sync Management

        /// <summary>
        /// Lazily recreated if null; Initialize normally creates it already.
        /// </summary>
        public List<SyncTransaction> Transactions
        {
            get
            {
                if (_transactions == null)
                {
                    _transactions = new List<SyncTransaction>();
                }

                return _transactions;
            }
        }

        public IGameInstance GameInstance
        {
            get
            {
                // If the repository has no instance for the GUID, this returns null and tries the
                // lookup again on the next read.
                if (_gameInstance == null && BadServiceLocator.Instance.GameInstanceRepository.TryGet(GameInstanceGuid, out IGameInstance instance))
                {
                    _gameInstance = instance;
                }

                return _gameInstance;
            }
        }

        /// <summary>
        /// Reading this has side effects: IsConfigured evaluates SyncedGameInstance, which queries
        /// SyncManager and may reset or rediscover _syncProfileID.
        /// </summary>
        public bool IsReady
        {
            get { return IsConfigured && PreferenceEnabled; }
        }

        public bool IsConfigured
        {
            get { return SyncedGameInstance != null; }
        }

        /// <summary>
        /// Like the other preference setters, it raises SyncSettingsChanged only when the value
        /// actually changes and only if GameInstance resolves.
        /// </summary>
        public bool PreferenceEnabled
        {
            get { return _preferenceEnabled; }
            set
            {
                if (_preferenceEnabled != value)
                {
                    _preferenceEnabled = value;
                    GameInstance?.RaiseGameInstanceChanged(GameInstancesChangedReason.SyncSettingsChanged, nameof(PreferenceEnabled));
                }
            }
        }

        /// <summary>
        /// The backing field is nullable so a null read from JSON is normalized to false on first
        /// access.
        /// </summary>
        public bool PreferenceAutoDelete
        {
            get
            {
                if (_preferenceAutoDelete == null)
                {
                    _preferenceAutoDelete = false;
                }

                return _preferenceAutoDelete == true;
            }
            set
            {
                if (_preferenceAutoDelete != value)
                {
                    _preferenceAutoDelete = value;
                    GameInstance?.RaiseGameInstanceChanged(GameInstancesChangedReason.SyncSettingsChanged, nameof(PreferenceAutoDelete));
                }
            }
        }

        public bool PreferenceAutoSync
        {
            get { return _preferenceAutoSync; }
            set
            {
                if (_preferenceAutoSync != value)
                {
                    _preferenceAutoSync = value;
                    GameInstance?.RaiseGameInstanceChanged(GameInstancesChangedReason.SyncSettingsChanged, nameof(PreferenceAutoSync));
                }
            }
        }

        public bool PreferenceBackupSavedVariables
        {
            get
            {
                if (_preferenceBackupSavedVariables == null)
                {
                    _preferenceBackupSavedVariables = false;
                }

                return _preferenceBackupSavedVariables == true;
            }
            set
            {
                if (_preferenceBackupSavedVariables != value)
                {
                    _preferenceBackupSavedVariables = value;
                    GameInstance?.RaiseGameInstanceChanged(GameInstancesChangedReason.SyncSettingsChanged, nameof(PreferenceBackupSavedVariables));
                }
            }
        }

        /// <summary>
        /// DateTime.MinValue is the "never" sentinel from the field initializer; any other value is
        /// stored as UTC and shown in local time, formatted with the current culture.
        /// </summary>
        public string DisplayLastSyncDate
        {
            get
            {
                if (_lastSyncDate == DateTime.MinValue)
                {
                    return "Never Synced";
                }
                else
                {
                    return _lastSyncDate.ToLocalTime().ToString();
                }
            }
        }

        /// <summary>
        /// The backup date comes from the server's synced instance, not from this profile, so it
        /// reads "Never Synced" whenever the profile is unlinked.
        /// </summary>
        public string DisplayLastBackupDate
        {
            get
            {
                if (SyncedGameInstance == null || SyncedGameInstance.LastBackupDate == DateTime.MinValue)
                {
                    return "Never Synced";
                }
                else
                {
                    return SyncedGameInstance.LastBackupDate.ToLocalTime().ToString();
                }
            }
        }

        /// <summary>
        /// Field initializers supply the defaults when the JSON has no value for a key.
        /// </summary>
        [JsonProperty("PreferenceAutoSync")]
        private bool _preferenceAutoSync = true;

        [JsonProperty("PreferenceAutoDelete")]
        private bool? _preferenceAutoDelete = false;

        [JsonProperty("PreferenceBackupSavedVariables")]
        private bool? _preferenceBackupSavedVariables = false;

        [JsonProperty("LastSyncDate")]
        private DateTime _lastSyncDate = DateTime.MinValue;

        /// <summary>
        /// The UTC date the profile was last synced to the server
        /// </summary>
        public DateTime LastSyncDate
        {
            get 
            { 
                return _lastSyncDate; 
            }
            set 
            { 
                if (_lastSyncDate != value)
                {
                    _lastSyncDate = value;
                    GameInstance?.RaiseGameInstanceChanged(GameInstancesChangedReason.SyncSettingsChanged, nameof(LastSyncDate));
                }
            }
        }

        public List<SyncedComputer> SyncedComputers
        {
            get { return SyncedGameInstance?.Computers; }
        }

        /// <summary>
        /// A null GameInstance throws inside the try, so it is also logged and turned into null.
        /// </summary>
        public List<SyncedGameInstance> SyncedGameInstances
        {
            get
            {
                try
                {
                    // Returns null on any failure, which the rediscovery in SyncedGameInstance
                    // treats as no match.
                    return SyncManager.Instance.GetSyncedGameInstancesByGame(GameInstance.GameTypeID);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Validates, then rediscovers. For example, stored ID 42 with group 42 cached but no
        /// computer entry for this instance GUID resets the ID to 0. The groups for this game are
        /// then searched for an entry with this GUID and this computer's ComputerID; finding it in
        /// group 57 stores 57 and returns that group.
        /// </summary>
        public SyncedGameInstance SyncedGameInstance
        {
            get
            {
                SyncedGameInstance syncedInstance = null;
                if (_syncProfileID > 0)
                {
                    syncedInstance = SyncManager.Instance.GetSyncedGameInstance(_syncProfileID);
                    if (syncedInstance == null || !syncedInstance.Computers.Exists(p => { return p.InstanceGuid == GameInstance.Guid.ToString(); }))
                    {
                        // if we didn't find it or the computer isn't there, reset the instanceID
                        _syncProfileID = 0;
                    }
                }
                
                if (_syncProfileID == 0)
                {
                    // no instance, try to discover it from game
                    if (GameInstance == null)
                    {
                        return null;
                    }

                    SyncedGameInstance game = SyncedGameInstances?.FirstOrDefault(p => { return p.Computers.Exists(c => { return c.InstanceGuid == GameInstance.Guid.ToString() && c.ComputerId == SyncManager.Instance.ComputerID; }); });
                    if (game != null)
                    {
                        _syncProfileID = game.InstanceId;
                        syncedInstance = game;
                    }
                }

                // Reading AddonSettingsProfile here also creates it if needed, so the backup
                // profile follows any newly discovered ID.
                if (_syncProfileID > 0)
                {
                    // make sure backup profile instance id matches
                    AddonSettingsProfile.SyncProfileID = _syncProfileID;
                }

                return syncedInstance;
            }
        }

        #endregion

        #region User Story Settings

        /// <summary>
        /// Needs a resolved game with a settings starting folder and a settings profile, and that
        /// profile exists only once the profile is linked or was deserialized.
        /// </summary>
        public bool IsBackupConfigured
        {
            get 
            { 
                if (GameInstance == null
                    || GameInstance.Game == null
                    || GameInstance.Game.AddonSettingsStartingFolder == null
                    || AddonSettingsProfile == null)
                {
                    return false;
                }

                return true; 
            }
        }

        /// <summary>
        /// Cleared and restored by SaveBackupAsync around a backup so the UI can show progress.
        /// </summary>
        public bool IsBackupIdle
        {
            get 
            {
                if (_isBackupIdle == null)
                {
                    _isBackupIdle = true;
                }

                return _isBackupIdle == true;
            }
            set
            {
                if (_isBackupIdle != value)
                {
                    _isBackupIdle = value;
                }
            }
        }

        #endregion

        public CSyncProfile()
        {
            Initialize();
        }

        public CSyncProfile(Guid gameInstanceGuid) : this()
        {
            _gameInstanceGuid = gameInstanceGuid;
        }

        /// <summary>
        /// Resets the runtime state; calling it on a live profile discards any queued transactions.
        /// </summary>
        public void Initialize()
        {
            // Prep for action
            _isBackupIdle = true;
            _isSavingTransactions = false;
            _transactions = new List<SyncTransaction>();
        }

        #region Create
        /// <summary>
        /// Attempts to create a sync group for this profile and updates the local game instance if appropriate.
        /// </summary>
        public async Task<CreateSyncGroupStatus> CreateGroupAsync(string instanceName)
        {
            // Only the success branch is wrapped in try/catch; an exception from this server call
            // reaches the caller. The cache is refreshed before the ID is set so later reads of
            // SyncedGameInstance find the new group. The settings profile is nulled so it is
            // rebuilt with the new ID, and the local mod list is then pushed as the group's first
            // snapshot. The SaveSnapshotAsync status is not checked; only an exception turns the
            // result into UnknownException.
            CreateSyncGroupResult response = await SyncManager.Instance.CreateGroupAsync(
                instanceName, 
                GameInstance.GameTypeID, 
                Environment.MachineName, 
                GameInstance.Guid.ToString(), 
                GameInstance.Name);

            if (response.Status == CreateSyncGroupStatus.Success)
            {
                try
                {
                    await SyncManager.Instance.UpdateCacheAsync(true);

                    // Set this as our current instance
                    _syncProfileID = response.InstanceId;
                    _savedVariablesProfile = null;

                    // apply our local as the pull for new groups
                    await SaveSnapshotAsync();

                    this.GameInstance?.RaiseGameInstanceChanged(GameInstancesChangedReason.SyncSettingsChanged, "CreateGroup");
                }
                catch (Exception e)
                {
                    Logger.Error(e, "CreateGroup() Failed to apply save snapshot");
                    return CreateSyncGroupStatus.UnknownException;
                }
            }

            return response.Status;
        }
        #endregion

        #region LeaveGroup/RemoveGroup

        /// <summary>
        /// Removes the given computer and instance from the currently linked group. On success, and
        /// only when RaisesLagunaEvents is true, it clears the link on the local profile owning
        /// instanceGuid and raises the change event in finally. A lookup failure is logged, and the
        /// server status is still returned.
        /// </summary>
        public async Task<LeaveSyncGroupStatus> RemoveGroupAsync(int computerID, string instanceGuid)
        {
            LeaveSyncGroupStatus response = await SyncManager.Instance.LeaveGroupAsync(SyncedGameInstance.InstanceId, computerID, instanceGuid);
            if (response == LeaveSyncGroupStatus.Success)
            {
                Logger.Info("Removed Computer: {0} from sync group: {1}".FormatWith(computerID, instanceGuid));

                await SyncManager.Instance.UpdateCacheAsync(true);

                if (GameInstance.RaisesLagunaEvents)
                {
                    try
                    {
                        BadServiceLocator.Instance.GameInstanceRepository.Get(instanceGuid).SyncProfile._syncProfileID = 0;
                        return response;
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "Could not notify removed game instance of group removal.");
                        return response;
                    }
                    finally
                    {
                        this.GameInstance?.RaiseGameInstanceChanged(GameInstancesChangedReason.SyncSettingsChanged, "RemoveGroup");
                    }
                }
            }

            return response; 
        }

        /// <summary>
        /// Leaves the local computer from the instance
        /// </summary>
        public async Task<LeaveSyncGroupStatus> LeaveGroupAsync()
        {
            // The local computer is matched by machine name, not ComputerID; with no match,
            // ComputerNotFound is returned without calling the server.
            SyncedComputer computer = SyncedGameInstance.Computers.FirstOrDefault(p => { return p.ComputerName == Environment.MachineName; });

            if (computer == null)
            {
                return LeaveSyncGroupStatus.ComputerNotFound;
            }

            // After a successful leave the cache is refreshed before the ID is cleared, so the
            // group is dropped locally only once the server has confirmed.
            LeaveSyncGroupStatus response = await SyncManager.Instance.LeaveGroupAsync(_syncProfileID, computer.ComputerId, GameInstance.Guid.ToString());

            if (response == LeaveSyncGroupStatus.Success)
            {
                Logger.Info("Local computer {0} leaving sync group {1}".FormatWith(computer.ComputerId, _syncProfileID));

                await SyncManager.Instance.UpdateCacheAsync(true);

                _syncProfileID = 0;
                this.GameInstance?.RaiseGameInstanceChanged(GameInstancesChangedReason.SyncSettingsChanged, "LeaveGroup");
            }

            return response;
        }
        #endregion

        #region Join Sync Group

        /// <summary>
        /// On success the ID is stored, and either the server's add-ons are applied (pull) or the
        /// local mods are pushed as the snapshot. ApplySnapshotAsync returns NotReady when
        /// PreferenceEnabled is false, in which case nothing is pulled, yet Success is still
        /// returned. Its result is not checked; only exceptions map to UnknownException.
        /// </summary>
        public async Task<JoinSyncGroupStatus> JoinGroupAsync(int instanceID, bool isRetry, bool pullFromServer = true)
        {
            JoinSyncGroupStatus response = await SyncManager.Instance.JoinGroupAsync(instanceID, Environment.MachineName, GameInstance.Guid.ToString(), GameInstance.Name);

            // One retry on GroupNotFound, keeping the caller's pullFromServer choice; isRetry
            // stops further recursion.
            if (!isRetry && response == JoinSyncGroupStatus.GroupNotFound)
            {
                // we might be colliding with another instance which linked it
                return await JoinGroupAsync(instanceID, true, pullFromServer);
            }

            if (response == JoinSyncGroupStatus.Success)
            {
                try
                {
                    Logger.Info("Joined local computer to sync group: {0}".FormatWith(instanceID));

                    await SyncManager.Instance.UpdateCacheAsync(true);
                    _syncProfileID = instanceID;
                    _savedVariablesProfile = null;

                    if (pullFromServer)
                    {
                        // pull the latest
                        await ApplySnapshotAsync();
                    }
                    else
                    {
                        //push
                        await SaveSnapshotAsync();
                    }

                    GameInstance?.RaiseGameInstanceChanged(GameInstancesChangedReason.SyncSettingsChanged, "JoinGroup");
                    return response;
                }
                catch(Exception e)
                {
                    Logger.Error(e, "JoinGroup - Failed to apply AddonSync snapshot");
                    return JoinSyncGroupStatus.UnknownException;
                }
            }

            return response;
        }
        #endregion

        #region Sync Snapshot

        /// <summary>
        /// Saves the current game instance to AddonSync
        /// </summary>
        public async Task<SaveSyncSnapshotStatus> SaveSnapshotAsync()
        {
            // Sends the full installed mod list for the current ID. An exception from this call
            // reaches the caller; only failures after a Success status are caught.
            SaveSyncSnapshotStatus response = await SyncManager.Instance.SaveSnapshotAsync(_syncProfileID, GameInstance.InstalledMods);

            if (response == SaveSyncSnapshotStatus.Success)
            {
                try
                {
                    Logger.Info("AddonSync snapshot saved for profile {0}".FormatWith(_syncProfileID));

                    // We should auto-update the Cache on Save just to keep in sync. The post update cache does an update below already.
                    await SyncManager.Instance.UpdateCacheAsync(true);

                    //This is used for UI display, profile doesn't actually apply settings because add-ons aren't installed yet
                    LastSyncDate = DateTime.UtcNow;

                    return response;
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Save sync snapshot failed", null);
                    return SaveSyncSnapshotStatus.UnknownException;
                }
            }

            return response;
        }
        #endregion

        #region Sync Snapshot Transactions
        /// <summary>
        /// Save transactions without applying a snapshot. This is a route through to maintain an abstraction layer of actions. 
        /// </summary>
        public async Task<SaveSyncTransactionsStatus> SaveTransactionsAsync()
        {
            // Make sure this profile is enabled and it has transactions to save. Else return.
            if (Transactions.Count == 0 || !this.IsReady || _isSavingTransactions)
            {
                // A skipped flush reports Success, so callers cannot tell it apart from a
                // completed send.
                return SaveSyncTransactionsStatus.Success;
            }

            List<SyncTransaction> transactions;
            // The list is copied and cleared under the lock, so transactions queued during the
            // network await land in the fresh list, not in the batch being sent.
            using (_transactionLock.Enter())
            {
                transactions = Transactions.ToList();
                Transactions.Clear();
            }

            _isSavingTransactions = true;
            SaveSyncTransactionsStatus response = await SyncManager.Instance.SaveTransactionsAsync(_syncProfileID, transactions);

            if (response == SaveSyncTransactionsStatus.Success)
            {
                // Update our cache here since we auto-update our display
                await SyncManager.Instance.UpdateCacheAsync(true);
            }
            else
            {
                // If for some reason we failed to save the transactions we're going to add them back to the transaction list
                // and hope we'll have internet at the next save attempt. 
                using (_transactionLock.Enter())
                {
                    // Failed items are appended after any queued meanwhile; batch [A,B] failing
                    // while C was added leaves [C,A,B] for the next attempt.
                    Transactions.AddRange(transactions);
                }
            }

            _isSavingTransactions = false;

            return response;
        }

        /// <summary>
        /// Queue transaction to be saved to AddonSync on next attempt.
        /// </summary>
        public void SaveTransaction(SyncTransactionType type, int addonID, int fileID)
        {
            // Only add transactions if the profile is enabled. Otherwise we'll build up an unbounded queue for
            // a profile that won't ever save or consume their transactions.
            if (this.IsReady)
            {
                // IsReady is evaluated on each call, which resolves SyncedGameInstance through
                // SyncManager every time.
                using (_transactionLock.Enter())
                {
                    Transactions.Add(new SyncTransaction(type, addonID, fileID));
                }
            }
        }
        #endregion

        #region Apply Snapshot

        /// <summary>
        /// The order matters. Readiness is checked first. It then refuses while transactions are
        /// queued, so unsent local changes are not overwritten by a server list that lacks them.
        /// Next it refreshes the cache, re-resolves the group and loads project data. It then
        /// removes, updates and installs add-ons, flushes any transactions recorded on the way, and
        /// stamps LastSyncDate.
        /// </summary>
        public async Task<AddonSyncResult> ApplySnapshotAsync()
        {
            if (!IsReady)
            {
                return AddonSyncResult.NotReady;
            }

            if (Transactions.Count > 0)
            {
                return AddonSyncResult.HasPendingTransactions;
            }

            Logger.Info("Looking for transactions to apply.");

            // The cache is refreshed with false here, unlike the true passed after server writes
            // elsewhere in this class.
            await SyncManager.Instance.UpdateCacheAsync(false);

            SyncedGameInstance syncedGameInstance = SyncedGameInstance;
            if (syncedGameInstance == null)
            {
                return AddonSyncResult.NotReady;
            }

            // The project list is refreshed so file lookups below can resolve.
            List<int> projectIds = syncedGameInstance.Addons.Select(p => p.AddonId).ToList();

            // Refreshes project data for every add-on ID in the group so the GetAddonFileById
            // lookups below can resolve.
            await BadServiceLocator.Instance.ProjectRepository.UpdateProjectsAsync(projectIds, false);

            if (PreferenceAutoDelete)
            {
                // Uninstalls mods missing from the group, matched by ModID but uninstalled by ID;
                // working copies and fuzzy matches are kept.
                foreach (string modID in GameInstance.InstalledMods.Where(p => { return !syncedGameInstance.Addons.Exists(a => a.AddonId == p.ModID) && !p.IsWorkingCopy && !p.IsFuzzyMatch; })
                    .Select(p => p.ID)
                    .ToList())
                {
                    Logger.Info("AddonSync uninstalling addon {0}".FormatWith(modID));
                    GameInstance.UninstallAddon(modID, true, false, false, true);
                }
            }

            // Targets group add-ons installed locally with a different file, skipping working
            // copies and modified installs. For example, group file 900 against local file 1000
            // with the same IsAlternate flag keeps 1000 and queues an Update transaction so the
            // server catches up; otherwise the local copy is switched to the remote file. A file
            // the repository cannot resolve is skipped.
            foreach (SyncedAddon remoteAddon in syncedGameInstance.Addons.Where(p => { return GameInstance.InstalledMods.Count(a => a.ModID == p.AddonId && a.InstalledFile.Id != p.FileId && !a.IsWorkingCopy && !a.IsModified) > 0; }).ToList())
            {
                Logger.Info("AddonSync updating addon {0}".FormatWith(remoteAddon.AddonId));
                AddonInstance localAddon = GameInstance.GetInstalledModByModID(remoteAddon.AddonId);
                Dratavo.Domain.Projects.Files.ProjectFile remoteFile = BadServiceLocator.Instance.ProjectRepository.GetAddonFileById(remoteAddon.AddonId, remoteAddon.FileId, true);
                if (remoteFile != null)
                {
                    // saved to AddonSync is earlier than what is installed locally, so just make a record of it.
                    if (remoteFile.Id < localAddon.InstalledFile.Id && remoteFile.IsAlternate == localAddon.InstalledFile.IsAlternate)
                    {
                        this.SaveTransaction(SyncTransactionType.Update, localAddon.ModID, localAddon.InstalledFile.Id);
                    }
                    else
                    {
                        GameInstance.UpdateAddOn(remoteAddon.AddonId, remoteFile, true);
                    }
                }
            }

            // Computed after the update pass; it covers only add-ons not installed at all, and
            // those whose file cannot be resolved are skipped.
            List<SyncedAddon> addonsToInstall = syncedGameInstance.Addons.Where(p => !GameInstance.IsModInstalled(p.AddonId)).ToList();
            foreach (SyncedAddon remoteAddon in addonsToInstall)
            {
                Logger.Info("AddonSync installing addon {0}".FormatWith(remoteAddon.AddonId));
                Dratavo.Domain.Projects.Files.ProjectFile remoteFile = BadServiceLocator.Instance.ProjectRepository.GetAddonFileById(remoteAddon.AddonId, remoteAddon.FileId, true);
                if (remoteFile != null)
                {
                    await GameInstance.InstallProjectAsync(remoteAddon.AddonId, remoteFile, true, global::Dratavo.Domain.Games.InstallSource.Default);
                }
            }

            // Sends the Update transactions queued by the update pass; the returned status is not
            // checked.
            await this.SaveTransactionsAsync();

            // This is used for UI display, profile doesn't actually apply settings because add-ons aren't installed yet
            LastSyncDate = DateTime.UtcNow;

            return AddonSyncResult.Successful;
        }
        #endregion

        #region Auto Save backup

        /// <summary>
        /// Does nothing unless the saved-variables backup preference is on.
        /// </summary>
        public async Task AutoSaveBackupAsync()
        {
            if (PreferenceBackupSavedVariables)
            {
                await this.SaveBackupAsync();
            }
        }

        #endregion

        #region Save backup

        /// <summary>
        /// Backs up the game's addon settings.
        /// </summary>
        public async Task<SaveUserBackupStatus> SaveBackupAsync()
        {
            // The profile is null while unlinked, so the backup fails early without touching the
            // idle flag.
            if (AddonSettingsProfile == null)
            {
                Logger.Error("AddonSettingsBackup: Failed - Null addon settings profile.");
                return SaveUserBackupStatus.Failure;
            }

            IsBackupIdle = false;
            SaveUserBackupStatus result = SaveUserBackupStatus.Failure;
            // Exceptions are logged and leave the result at Failure, so execution always reaches
            // the line that restores IsBackupIdle; the change event is raised only on success.
            try
            {
                result = await this.AddonSettingsProfile.BackupAsync();
            }
            catch (Exception e)
            {
                Logger.Error(e, "AddonSettingsBackup: Failed - Error Saving.");
            }

            // Let the UI know we changed state
            if (result == SaveUserBackupStatus.Success)
            {
                Logger.Info("AddonSettingsBackup: Successful.");
                this.GameInstance?.RaiseGameInstanceChanged(GameInstancesChangedReason.SyncSettingsChanged, "Backup");
            }

            IsBackupIdle = true;
            return result;
        }

        #endregion
    }
}
