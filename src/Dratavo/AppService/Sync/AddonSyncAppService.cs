/*
 * Exposes addon sync operations for game instances. It refreshes or clears the SyncManager
 * singleton's cache and runs group create, join, leave, computer removal, backup, snapshot apply
 * and preference updates through an instance's sync profile. Most request methods follow the same
 * path. They resolve the instance from its GUID string through GetGameInstance, await one
 * sync-profile call, and turn the returned status into a response object with a user-facing
 * message. Exceptions are logged with the request's identifiers and rethrown, so lookup and call
 * failures reach the caller as exceptions rather than as responses.
 */
using System;
using System.Threading.Tasks;
using FenlaLia.Contract.Mods.Sync;
using Dratavo.Logging;
using Dratavo.Radium.AddonSync;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts.Sync;
using Dratavo.Radium.DesktopService.Features.Mods.Extensions;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.Games.Instance;
using Dratavo.Domain.ModSync;
using System.Linq;
using Dratavo.Domain.Platform;

namespace Dratavo.AppService.Sync
{
    class AddonSyncAppService : IAddonSyncAppService
    {
        readonly IGameInstanceRepository _gameInstanceRepository;
        readonly IEnvironmentService _environmentService;
        private readonly Radium.AddonSync.ISyncManagerDelegate _delegate;
        public ILogger _logger { get; }

        public AddonSyncAppService(ILogger logger, 
                                   IGameInstanceRepository gameInstanceRepository,
                                   IEnvironmentService environmentService,
                                   Radium.AddonSync.ISyncManagerDelegate @delegate)
        {
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _environmentService = environmentService;
            _delegate = @delegate;
        }

        public async Task PerformSyncAsync()
        {
            _logger.Info("Performing addon sync...");
            // The cache is cleared before the refresh so the refresh starts empty. Update checks
            // run only after the refresh has completed, and only for instances of
            // AddonGameInstance type.
            SyncManager.Instance.ResetCache();
            await SyncManager.Instance.UpdateCacheAsync(true);
            _gameInstanceRepository.CheckForUpdatesAfterProfileSync(typeof(Radium.Addons.AddonGameInstance));
        }

        public void CleanSyncState()
        {
            _logger.Info("Cleaning addon sync state");
            // Only clears the cache; unlike PerformSyncAsync, it does not refresh it afterwards.
            SyncManager.Instance.ResetCache();
        }

        public AddonSyncGroupModel[] AddonSyncGetGroups(int gameId)
        {
            try
            {
                // Any failure is logged with the game id and rethrown unchanged.
                return AddonSyncExtensions.ToAddonSyncGroupModels(SyncManager.Instance.GetSyncedGameInstancesByGame(gameId));
            }
            catch (Exception e)
            {
                _logger.Error(e, $"AddonSyncGetGroups: get for'{gameId}' error");
                throw;
            }
        }

        public async Task<AddonSyncCreateGroupResponse> AddonSyncCreateGroupAsync(AddonSyncCreateGroupRequest request)
        {
            try
            {
                // The sync profile is not checked here. A null SyncProfile surfaces as a
                // NullReferenceException on the next line, which the catch logs and rethrows.
                var gameInstance = GetGameInstance(request.GameInstanceGuid, false);
                var response = await gameInstance.SyncProfile.CreateGroupAsync(request.Name);
                // Only Success and GroupAlreadyExists get their own reason; any other status is
                // reported as the generic Unknown reason.
                switch (response)
                {
                    case CreateSyncGroupStatus.Success:
                        {
                            return new AddonSyncCreateGroupResponse {Success = true,};
                        }
                    case CreateSyncGroupStatus.GroupAlreadyExists:
                        {
                            return new AddonSyncCreateGroupResponse
                            {
                                Success = false,
                                ErrorReason = AddonSyncCreateGroupErrorReason.GroupAlreadyExists,
                                Error = "A profile of the same name already exists for this game"
                            };
                        }
                    default:
                        {
                            return new AddonSyncCreateGroupResponse
                            {
                                Success = false,
                                Error = "Could not create the sync profile",
                                ErrorReason = AddonSyncCreateGroupErrorReason.Unknown
                            };
                        }
                }
            }
            catch (Exception ex)
            {
                // A null request has already thrown at request.GameInstanceGuid above. The
                // null-conditional operators let this log line still be built, with empty name and
                // guid.
                _logger.Error(ex, "AddonSyncCreateGroup: " + request?.Name + " " + "'" + request?.GameInstanceGuid + "'" + " - " + ex.Message);
                throw;
            }
        }

        public async Task<AddonSyncJoinGroupResponse> AddonSyncJoinGroupAsync(AddonSyncJoinGroupRequest request)
        {
            try
            {
                var gameInstance = GetGameInstance(request.GameInstanceGuid, false);
                // ApplySnapshot defaults to true when the request leaves it null. The middle
                // argument is always false here.
                var response = await gameInstance.SyncProfile.JoinGroupAsync(request.GroupId, false,
                    request.ApplySnapshot ?? true);
                // Success returns true. AlreadyInGroup and GroupNotFound get their own messages,
                // and any other status gets a generic one.
                switch (response)
                {
                    case JoinSyncGroupStatus.Success:
                        {
                            return new AddonSyncJoinGroupResponse(true);
                        }
                    
                        case JoinSyncGroupStatus.AlreadyInGroup:
                        return new AddonSyncJoinGroupResponse(false) {Error = "This game instance is already in this group"};
                        
                    case JoinSyncGroupStatus.GroupNotFound:
                        return new AddonSyncJoinGroupResponse(false) {Error = "Group not found"};
                        default:
                            return new AddonSyncJoinGroupResponse(false) {Error = "An error occurred while joining this sync group."};
                }
                
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "AddonSyncJoinGroup: " + request?.GameInstanceGuid + " " + $"'{request?.GroupId}' - {ex.Message}");
                throw;
            }
        }

        public async Task<CommonAddonResponse> AddonSyncLeaveGroupAsync(AddonSyncLeaveGroupRequest request)
        {
            try
            {
                var gameInstance = GetGameInstance(request.GameInstanceGuid, false);
                var response = await gameInstance.SyncProfile.LeaveGroupAsync();
                // Leaving acts on the instance's current group, so the request carries only the
                // instance GUID. ComputerNotFound and GroupNotFound get their own messages, and
                // other statuses get a generic one.
                switch (response)
                {
                    case LeaveSyncGroupStatus.Success:
                    {
                        return new CommonAddonResponse(true);
                    }

                    case LeaveSyncGroupStatus.ComputerNotFound:
                        return new CommonAddonResponse(false) { Error = "Computer not found in group" };

                    case LeaveSyncGroupStatus.GroupNotFound:
                        return new CommonAddonResponse(false) { Error = "Cannot find specified group" };
                        default:
                            return new CommonAddonResponse(false) { Error = "An error occurred while leaving this sync group" };

                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"AddonSyncLeaveGroup: '{request?.GameInstanceGuid}' - {ex.Message}");
                throw;
            }
        }

        public async Task<CommonAddonResponse> AddonSyncRemoveComputerAsync(AddonSyncRemoveComputerRequest request)
        {
            try
            {
                // Validation is on because the next line searches SyncedComputers. A null profile
                // or list throws a descriptive exception instead of a NullReferenceException.
                var gameInstance = GetGameInstance(request.GameInstanceGuid, true);

                // Matched on InstanceGuid against the request's ComputerGuid, and the first match
                // wins. Its ComputerId and InstanceGuid are both passed to the removal call.
                var computer = gameInstance.SyncProfile.SyncedComputers.FirstOrDefault(c => c.InstanceGuid == request.ComputerGuid);
               
                if (computer == null)
                {
                    // Thrown inside the try, so the catch below logs it with both GUIDs and
                    // rethrows it.
                    throw new Exception($"Computer {request.ComputerGuid} not found in sync profile");
                }

                var response = await gameInstance.SyncProfile.RemoveGroupAsync(computer.ComputerId,
                    computer.InstanceGuid);
                switch (response)
                {
                        case LeaveSyncGroupStatus.Success:
                        {
                            return new CommonAddonResponse(true);
                        }
                }
                
                // Only Success returns a response, and every other status falls through to this
                // exception. Unlike leaving, a failed removal never comes back as a false
                // response.
                throw new Exception("An error occurred while removing this computer");
            }
            catch (Exception ex)
            {
                _logger.Error(ex,
                    "AddonSyncRemoveComputer: " + "'" + request.GameInstanceGuid + "' - " + "'" + request.ComputerGuid +
                    "'" + " ");
                throw;
            }
        }

        public async Task<CommonAddonResponse> AddonSyncSaveBackupAsync(AddonSyncSaveBackupRequest request)
        {
            try
            {
                var gameInstance = GetGameInstance(request.GameInstanceGuid, true);
                // NoChangeDetected counts as a failure here, so callers get Success = false even
                // though the server already holds a matching backup.
                var response = await gameInstance.SyncProfile.SaveBackupAsync();
                // NoMatchingFiles and any other status also return Success = false, each with its
                // own message.
                switch (response)
                {
                        case SaveUserBackupStatus.Success:
                        {
                            return new CommonAddonResponse(true);
                        }

                        case SaveUserBackupStatus.NoChangeDetected:
                            return new CommonAddonResponse(false) {Error = "The most recent backup on the server already matches your current addon settings"};

                        case SaveUserBackupStatus.NoMatchingFiles:
                            return new CommonAddonResponse(false) {Error = "No addon settings were found"};
                        default:
                            return new CommonAddonResponse(false) {Error = "Your addon settings could not be backed up"};
                }
               
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "AddonSyncSaveBackup: " + "'" + request.GameInstanceGuid + "'");
                throw;
            }
        }

        public async Task<CommonAddonResponse> AddonSyncApplySnapshotAsync(AddonSyncApplySnapshotRequest request)
        {
            try
            {
                var gameInstance = GetGameInstance(request.GameInstanceGuid, true);
                // Unlike the other calls, this returns an AddonSyncResult. Its messages tell a
                // sync that is already running apart from one that is not ready yet.
                var result = await gameInstance.SyncProfile.ApplySnapshotAsync();
                switch (result)
                {
                    case Radium.Addons.Enumerations.AddonSyncResult.Successful:
                        {
                            return new CommonAddonResponse(true);
                        }
                    case Radium.Addons.Enumerations.AddonSyncResult.HasPendingTransactions:
                        return new CommonAddonResponse(false)
                            {Error = "Addon sync is already running."};
                    case Radium.Addons.Enumerations.AddonSyncResult.NotReady:
                        return new CommonAddonResponse(false)
                            {Error = "Addon sync is not ready. Try again in a few moments."};
                    default:
                        return new CommonAddonResponse(false)
                            {Error = "General failure when attempting sync operation."};
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "AddonSyncApplySnapshot: " + request.GameInstanceGuid);
                throw;
            }
        }

        public bool AddonSyncUpdatePreferences(AddonSyncUpdatePreferencesRequest request)
        {
            try
            {
                var gameInstance = GetGameInstance(request.GameInstanceGuid, false);
                // All four assignments sit inside the BeginChange scope, which is disposed after
                // the last one even if an assignment throws. With validation off, a null
                // SyncProfile throws on the first assignment.
                using (gameInstance.BeginChange())
                {
                    gameInstance.SyncProfile.PreferenceEnabled = request.IsEnabled;
                    gameInstance.SyncProfile.PreferenceAutoDelete = request.ShouldAutoDelete;
                    gameInstance.SyncProfile.PreferenceAutoSync = request.ShouldAutoSync;
                    gameInstance.SyncProfile.PreferenceBackupSavedVariables = request.ShouldBackupSavedVariables;
                }

                // Returns true whenever nothing threw. A failure is always rethrown and never
                // reported as false.
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "AddonSyncUpdatePreferences: " +  "'" + request.GameInstanceGuid + "'" + " error" );
                throw;
            }
        }

        public string GetComputerName()
        {
            // Reports this machine's name as given by the environment service, independent of any
            // game instance.
            return _environmentService.GetMachineName();
        }

        private Radium.IGameInstance GetGameInstance(string gameInstanceGuid, bool validateSyncProfile)
        {
            // new Guid throws FormatException for a malformed string and ArgumentNullException for
            // null, before the repository is consulted. Callers' catch blocks then log and rethrow
            // it.
            var gameInstance = _gameInstanceRepository.Get(new Guid(gameInstanceGuid));
            
            if (gameInstance == null)
            {
                throw new Exception("Game instance not found in database.");
            }

            // Callers pass false when they need only the instance. A missing SyncProfile then
            // fails at its first use instead of here.
            if (!validateSyncProfile)
            {
                return gameInstance;
            }

            if (gameInstance.SyncProfile == null || gameInstance.SyncProfile.SyncedComputers == null)
            {
                // The Guid for the message is read through IDomainGameInstance. The explicit cast
                // throws InvalidCastException for an instance that does not implement it.
                throw new Exception(
                    $"Game instance {((Domain.Games.Instance.IDomainGameInstance)gameInstance).Guid} " + "has null or invalid sync profile");
            }

            return gameInstance;
        }
    }
}
