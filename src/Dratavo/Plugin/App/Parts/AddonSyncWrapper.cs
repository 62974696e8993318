/*
 * Turns addon sync requests into calls on the SyncManager singleton and on a game instance's
 * SyncProfile. It then maps each returned status enum to a response object that carries
 * user-facing error text. Initialize hands SyncManager the delegate given at construction.
 * PerformSync refreshes the addon cache and then asks GameInstanceDatabase to recheck addon game
 * instances. Request methods that take a game instance GUID string resolve it through
 * GetGameInstance, and each try-wrapped method logs a failure with the request's identifiers
 * before rethrowing, so the caller gets both a log entry and the exception.
 */
using System;
using System.Linq;
using Dratavo.Common.Base;
using Dratavo.Logging;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.DesktopService.Features.Mods.Extensions;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.AddonSync;
using Dratavo.Radium.Games;

namespace Dratavo.Plugin.App.Parts
{
    /// <summary> Wraps calls for <see cref="SyncManager"/> </summary>
    internal class AddonSyncWrapper : BaseWrapper
    {
        #region Fields

        /// <summary>
        /// Stored at construction and read only by Initialize, which passes it on to
        /// SyncManager.Instance.
        /// </summary>
        private readonly ISyncManagerDelegate _delegate;

        #endregion

        public AddonSyncWrapper(GarreVikWrapper appWrapper, ISyncManagerDelegate delegate_) : base(appWrapper)
        {
            _delegate = delegate_;
        }

        #region SyncManager wrappers

        public void Initialize()
        {
            // Hands the delegate from the constructor to the shared SyncManager.Instance, which is
            // also used by PerformSync and AddonSyncGetGroups.
            SyncManager.Instance.Initialize(_delegate);
        }

        public void PerformSync()
        {
            // Wait blocks for at most UpdateCacheTimeout and its bool result is ignored, so the
            // instance recheck below runs whether or not the cache update finished in time.
            Logger.Info("Performing addon sync...");
            
            // Update the cache of addons - synchronously with a timeout.
            SyncManager.Instance.UpdateCache(true).Wait(SyncManager.UpdateCacheTimeout);

            // Updating the cache of addons for a given game instance may update addon states, so update the state of each game instance.
            GameInstanceDatabase.Instance.CheckForUpdatesAfterProfileSync(typeof(Radium.Addons.AddonGameInstance));
        }

        /// <summary>
        /// Gets a list of all synced groups for the given game identifier
        /// </summary>
        public AddonSyncGroupModel[] AddonSyncGetGroups(int gameId)
        {
            try
            {
                // The game id is passed straight through without checks, and the synced instances
                // it yields are converted by the ToAddonSyncGroupModels extension.
                return SyncManager.Instance.GetSyncedGameInstancesByGame(gameId).ToAddonSyncGroupModels();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"AddonSyncGetGroups: get for'{gameId}' error");
                throw ex;
            }
        }

        /// <summary>
        /// Creates a new sync group using the provided game instance
        /// </summary>
        public AddonSyncCreateGroupResponse AddonSyncCreateGroup(AddonSyncCreateGroupRequest request)
        {
            try
            {
                // Resolved without validateSyncProfile, so a null SyncProfile fails on the next
                // line as a NullReferenceException that goes through the catch below.
                var gameInstance = GetGameInstance(request.GameInstanceGuid);
                var status = gameInstance.SyncProfile.CreateGroup(request.Name);
                // Failed and any unlisted status share the same generic message, and only
                // DuplicateEntryFound gets a message about the name already being used for the
                // game.
                switch (status)
                {
                    case AddonService.DataModels.Client.CreateSyncGroupStatus.Failed:
                        return new AddonSyncCreateGroupResponse { Success = false, Error = "Could not create the sync profile" };
                    case AddonService.DataModels.Client.CreateSyncGroupStatus.Success:
                        return new AddonSyncCreateGroupResponse { Success = true };
                    case AddonService.DataModels.Client.CreateSyncGroupStatus.DuplicateEntryFound:
                        return new AddonSyncCreateGroupResponse { Success = false, Error = "A profile of the same name already exists for this game" };
                    default:
                        return new AddonSyncCreateGroupResponse { Success = false, Error = "Could not create the sync profile" };
                }
            }
            catch (Exception ex)
            {
                // The null-conditionals let this log line run when request itself is null, since
                // that case throws above at request.GameInstanceGuid and lands here.
                Logger.Error(ex, $"AddonSyncCreateGroup: {request?.Name} '{request?.GameInstanceGuid}' - {ex.Message}");
                throw ex;
            }
        }

        public AddonSyncJoinGroupResponse AddonSyncJoinGroup(AddonSyncJoinGroupRequest request)
        {
            try
            {
                var gameInstance = GetGameInstance(request.GameInstanceGuid);
                // A null ApplySnapshot becomes true, so a request that omits it passes
                // applySnapshot true, and dialogs stay enabled because disableDialogs is false.
                var status = gameInstance.SyncProfile.JoinGroup(
                    request.GroupId, disableDialogs: false, applySnapshot: request.ApplySnapshot ?? true);

                // Failed and unlisted statuses share one generic message, while NotFound and
                // AlreadyInGroup each get their own text.
                switch (status)
                {
                    case AddonService.DataModels.Client.JoinSyncGroupStatus.Failed:
                        return new AddonSyncJoinGroupResponse(false) { Error = "An error occurred while joining this sync group." };
                    case AddonService.DataModels.Client.JoinSyncGroupStatus.Success:
                        return new AddonSyncJoinGroupResponse(true);
                    case AddonService.DataModels.Client.JoinSyncGroupStatus.NotFound:
                        return new AddonSyncJoinGroupResponse(false) { Error = "Group not found" };
                    case AddonService.DataModels.Client.JoinSyncGroupStatus.AlreadyInGroup:
                        return new AddonSyncJoinGroupResponse(false) { Error = "This game instance is already in this group" };
                    default:
                        return new AddonSyncJoinGroupResponse(false) { Error = "An error occurred while joining this sync group." };
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"AddonSyncJoinGroup: {request?.GameInstanceGuid} '{request?.GroupId}' - {ex.Message}");
                throw ex;
            }
        }

        public CommonAddonResponse AddonSyncLeaveGroup(AddonSyncLeaveGroupRequest request)
        {
            try
            {
                var gameInstance = GetGameInstance(request.GameInstanceGuid);
                // LeaveGroup takes no group id, so the request only needs the instance GUID.
                var status = gameInstance.SyncProfile.LeaveGroup();
                // Failed and unlisted statuses share one generic message, while ComputerNotInGroup
                // and GroupNotFound each report their own cause.
                switch (status)
                {
                    case AddonService.DataModels.Client.LeaveSyncGroupStatus.Failed:
                        return new CommonAddonResponse(false) { Error = "An error occurred while leaving this sync group" };
                    case AddonService.DataModels.Client.LeaveSyncGroupStatus.Success:
                        return new CommonAddonResponse(true);
                    case AddonService.DataModels.Client.LeaveSyncGroupStatus.ComputerNotInGroup:
                        return new CommonAddonResponse(false) { Error = "Computer not found in group" };
                    case AddonService.DataModels.Client.LeaveSyncGroupStatus.GroupNotFound:
                        return new CommonAddonResponse(false) { Error = "Cannot find specified group" };
                    default:
                        return new CommonAddonResponse(false) { Error = "An error occurred while leaving this sync group" };
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"AddonSyncLeaveGroup: '{request?.GameInstanceGuid}' - {ex.Message}");
                throw ex;
            }
        }

        public CommonAddonResponse AddonSyncRemoveComputer(AddonSyncRemoveComputerRequest request)
        {
            try
            {
                // Passing true guarantees SyncedComputers is non-null before the FirstOrDefault
                // below enumerates it.
                var gameInstance = GetGameInstance(request.GameInstanceGuid, true);
                // Matches the synced computer whose InstanceGuid equals request.ComputerGuid, and
                // with no match FirstOrDefault gives null and the next line throws.
                var computer = gameInstance.SyncProfile.SyncedComputers.FirstOrDefault(c => c.InstanceGuid == request.ComputerGuid);
                if (computer == null) throw new Exception($"Computer {request.ComputerGuid} not found in sync profile");

                // The matched computer's own ComputerId and InstanceGuid are passed, not the
                // request values, and the result is read as a LeaveSyncGroupStatus.
                var status = gameInstance.SyncProfile.RemoveGroup(computer.ComputerId, computer.InstanceGuid);

                // Unlike the other methods, a status other than Success becomes an exception
                // rather than a failed response, so callers get either a true response or a throw.
                if (status == AddonService.DataModels.Client.LeaveSyncGroupStatus.Success)
                {
                    return new CommonAddonResponse(true);
                }

                throw new Exception("An error occurred while removing this computer");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"AddonSyncRemoveComputer: '{request.GameInstanceGuid}' - '{request.ComputerGuid}' ");
                throw ex;
            }
        }

        public CommonAddonResponse AddonSyncSaveBackup(AddonSyncSaveBackupRequest request)
        {
            try
            {
                // Validation throws before SaveBackup when the profile or its SyncedComputers list
                // is null.
                var gameInstance = GetGameInstance(request.GameInstanceGuid, true);
                var result = gameInstance.SyncProfile.SaveBackup();
                // Only Success yields true; LocalFilesOnly and BackupFilesMatch get their own
                // explanations, and Failed and unlisted values share the generic message.
                switch (result)
                {
                    case AddonService.DataModels.Client.SaveUserBackupStatus.Failed:
                        return new CommonAddonResponse(false) { Error = "Your addon settings could not be backed up" };
                    case AddonService.DataModels.Client.SaveUserBackupStatus.Success:
                        return new CommonAddonResponse(true);
                    case AddonService.DataModels.Client.SaveUserBackupStatus.LocalFilesOnly:
                        return new CommonAddonResponse(false) { Error = "No addon settings were found" };
                    case AddonService.DataModels.Client.SaveUserBackupStatus.BackupFilesMatch:
                        return new CommonAddonResponse(false) { Error = "The most recent backup on the server already matches your current addon settings" };
                    default:
                        return new CommonAddonResponse(false) { Error = "Your addon settings could not be backed up" };
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"AddonSyncSaveBackup: '{request.GameInstanceGuid}'");
                throw ex;
            }
        }

        public CommonAddonResponse AddonSyncApplySnapshot(AddonSyncApplySnapshotRequest request)
        {
            try
            {
                var gameInstance = GetGameInstance(request.GameInstanceGuid, true);
                var result = gameInstance.SyncProfile.ApplySnapshot();
                // Any result other than Success, AlreadyRunning and NotReady maps to the general
                // failure message.
                switch (result)
                {
                    case Radium.Addons.Enumerations.AddonSyncResult.Success:
                        return new CommonAddonResponse(true);
                    case Radium.Addons.Enumerations.AddonSyncResult.AlreadyRunning:
                        return new CommonAddonResponse(false) { Error = "Addon sync is already running." };
                    case Radium.Addons.Enumerations.AddonSyncResult.NotReady:
                        return new CommonAddonResponse(false) { Error = "Addon sync is not ready. Try again in a few moments." };
                    default:
                        return new CommonAddonResponse(false) { Error = "General failure when attempting sync operation." };
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"AddonSyncApplySnapshot: {request.GameInstanceGuid}");
                throw ex;
            }
        }

        public CommonAddonResponse AddonSyncRestoreBackup(AddonSyncRestoreBackupRequest request)
        {
            try
            {
                var gameInstance = GetGameInstance(request.GameInstanceGuid, true);
                var result = gameInstance.SyncProfile.RestoreBackup();
                switch (result)
                {
                    case Radium.Addons.Enumerations.RestoreBackupResult.Success:
                        return new CommonAddonResponse(true);
                    case Radium.Addons.Enumerations.RestoreBackupResult.BackupMatchesSettings:
                        return new CommonAddonResponse(false) { Error = "Your current addon settings already match the most recent backup" };
                    case Radium.Addons.Enumerations.RestoreBackupResult.FailedToDownloadBackup:
                        return new CommonAddonResponse(false) { Error = "Failed to download backup from the server" };
                    case Radium.Addons.Enumerations.RestoreBackupResult.LocalDirectoryDoesNotExist:
                        // The path only feeds the message text, and it falls back to an empty
                        // string when SyncProfile or its AddonSettingsProfile is null.
                        var path = gameInstance?.SyncProfile == null || gameInstance.SyncProfile.AddonSettingsProfile == null ? string.Empty : gameInstance.SyncProfile.AddonSettingsProfile.RootFolder.FullName;
                        return new CommonAddonResponse(false) { Error = $"The local addon settings directory '{path}' does not exist" };
                    default:
                        return new CommonAddonResponse(false) { Error = "Restoring from backup failed" };
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"AddonSyncRestoreBackup: {request.GameInstanceGuid}");
                throw ex;
            }
        }

        public bool AddonSyncUpdatePreferences(AddonSyncUpdatePreferencesRequest request)
        {
            try
            {
                var gameInstance = GetGameInstance(request.GameInstanceGuid);
                // All four preference writes sit inside the scope returned by BeginChange, which
                // is disposed after the last write, or as soon as one of them throws.
                using (gameInstance.BeginChange())
                {
                    gameInstance.SyncProfile.PreferenceEnabled = request.IsEnabled;
                    gameInstance.SyncProfile.PreferenceAutoDelete = request.ShouldAutoDelete;
                    gameInstance.SyncProfile.PreferenceAutoSync = request.ShouldAutoSync;
                    gameInstance.SyncProfile.PreferenceBackupSavedVariables = request.ShouldBackupSavedVariables;
                }
                // Success is signalled only by returning true, and any failure is reported by the
                // rethrown exception.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"AddonSyncUpdatePreferences: '{request.GameInstanceGuid}' error");
                throw ex;
            }
        }

        public string GetComputerName()
        {
            // Removes every occurrence of ".local" from the machine name, so for example
            // "desk.local" becomes "desk".
            return Environment.MachineName.Replace(".local", string.Empty);
        }
        #endregion

        private Radium.IGameInstance GetGameInstance(string gameInstanceGuid, bool validateSyncProfile = false)
        {
            // new Guid throws FormatException for a malformed string and ArgumentNullException for
            // null before the database is consulted, and both reach the calling method's catch.
            var gameInstance = GameInstanceDatabase.Instance.GetByGuid(new Guid(gameInstanceGuid));
            if (gameInstance == null) throw new Exception("Game instance not found in database.");

            // Only RemoveComputer, SaveBackup, ApplySnapshot and RestoreBackup pass true, and the
            // other callers accept an instance whose SyncProfile may be null.
            if (validateSyncProfile)
            {
                if (gameInstance.SyncProfile == null || gameInstance.SyncProfile.SyncedComputers == null)
                {
                    throw new Exception($"Game instance {gameInstance.Guid} " + 
                                        "has null or invalid sync profile");
                }
            }

            return gameInstance;
        }
    }
}
