/*
 * Exposes a flat set of lowercase, callback-style methods and a set of Action<object> events over
 * one API instance, so a caller that works only with plain objects and callbacks can drive it.
 * Each public method passes its arguments to a sub-object of _api (GameInstances, GameDetection,
 * InstalledAddons, AddonSync, Minecraft, Settings) and relays the typed result to the callback as
 * an object. Methods that take an object payload first turn it into a typed request with a
 * FromJson call, and report parse exceptions through the callback as a failed CallbackResult. In
 * the other direction, the adapter passes itself to the API constructor and implements the
 * delegate interfaces, each of which converts its arguments and raises the matching event, while
 * Dispose releases the API and drops every event subscriber.
 */
using System;

using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.AddonSync;
using Dratavo.Radium.DesktopService.Features.Mods;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts.Common;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.DesktopService.Features.Mods.Extensions;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.DesktopService.Features.Mods.Settings;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Addons;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Global;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft;
using Dratavo.Radium.Games;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.Models;

using Dratavo.Plugin.App.Parts;
using Dratavo.Plugin.Models;

namespace Dratavo.Plugin {
    /// <summary>
    /// One instance serves as the delegate for each interface listed; the implementations at the
    /// end of the class turn each delegate call into one of the events below.
    /// </summary>
    public class APIAdpater : IDratavoDelegate,
                              IGameInstanceDatabaseDelegate,
                              IAddonsInstallTaskTrackerDelegate,
                              IInstalledAddonDatabaseDelegate,
                              IGameManagerDelegate,
                              ISyncManagerDelegate,
                              IMinecraftDelegate,
                              IDisposable {

        private static readonly LogCategory _logger = new LogCategory("APIAdpater");

        /// <summary>
        /// Each event carries one object argument whose shape depends on the source: some pass an
        /// event-args object or model as received, others wrap values in an anonymous object.
        /// Events are raised with ?.Invoke, so a notification with no subscriber is dropped
        /// silently.
        /// </summary>
        public event Action<object> onAnalyzingGameInstance;
        public event Action<object> onInstallAddonTaskProgress;
        public event Action<object> onUpdateAddonTaskProgress;
        public event Action<object> onAddonTaskCompletion;
        public event Action<object> onGameInstanceAddonDetected;
        public event Action<object> onGameInstanceAddonUninstalled;
        public event Action<object> onGameInstanceDetected;
        public event Action<object> onAddonInstanceChanged;
        public event Action<object> onGameInstanceChanged;
        public event Action<object> onGameInstanceScanStarted;
        public event Action<object> onGameInstanceScanCompleted;
        public event Action<object> onGamesScanStarted;
        public event Action<object> onGamesScanProgress;
        public event Action<object> onGamesScanCompleted;
        public event Action<object> onSyncManagerIsBusyChanged;
        public event Action<object> onMinecraftInstanceChanged;
        public event Action<object> onMinecraftInstanceTaskProgressChanged;
        public event Action<object> onMinecraftInstanceTaskCompleted;
        public event Action<object> onMinecraftLauncherInstallCompleted;
        public event Action<object> onMinecraftLauncherInstallProgress;

        /// <summary>
        /// Readonly and set once in the constructor; every public method goes through it, and
        /// Dispose releases it.
        /// </summary>
        private readonly API _api;

        /// <summary>
        /// Passing this gives the API instance a reference to the adapter, whose delegate
        /// implementations at the end of the class raise the public events.
        /// </summary>
        public APIAdpater() {
            _api = new API(this);
        }

        /// <summary>
        /// Pure pass-through: the folder string goes to the API unchanged and whatever result it
        /// reports is handed to the callback as an object.
        /// </summary>
        public void createFolder(string folder, Action<object> callback) {
            _api.CreateFolder(folder, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Parsing and the Init call share one try block, so an exception thrown synchronously by
        /// either is turned into a failed CallbackResult carrying the exception message instead of
        /// reaching the caller.
        /// </summary>
        public void init(object initializationSettingsJson, Action<object> callback) {
            try {
                // A null settings object is not treated as an error: parseInitSettings returns
                // null and Init receives null settings.
                var initSettings = parseInitSettings(initializationSettingsJson);
                _api.Init(initSettings, (res) => {
                    callback(res);
                });
            }
            catch (Exception ex) {
                // With a null callback the ?. guard means the error report is lost, and no
                // exception escapes.
                callback?.Invoke(new CallbackResult(false, ex.Message));
            }
        }

        /// <summary>
        /// overrideExisting is forwarded unchanged to MigrateTwitch.
        /// </summary>
        public void migrate(bool overrideExisting, Action<object> callback) {
            _api.MigrateTwitch(overrideExisting, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Any exception from Dispose is swallowed, so shutdown never throws. If _api.Dispose
        /// throws, the event fields stay attached, because clearing them comes after that call.
        /// </summary>
        public void shutdown() {
            try { Dispose(); }
            catch { }
        }


        /// <summary>
        /// A null settings object is handed straight to AddonsSettings.FromJson; any exception it
        /// or the update call throws synchronously is reported through the callback.
        /// </summary>
        public void updateAddonsSettings(object settings, Action<object> callback) {
            try {
                var updateSettings = AddonsSettings.FromJson(settings);
                _api.Settings.UpdateAddonsSettings(updateSettings, (res) => {
                    callback(res);
                });
            }
            catch (Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
            }
        }

        /// <summary>
        /// Same pattern as updateAddonsSettings, using MinecraftSettings.FromJson and the Minecraft
        /// update on _api.Settings.
        /// </summary>
        public void updateMinecraftSettings(object settings, Action<object> callback) {
            try {
                var updateSettings = MinecraftSettings.FromJson(settings);
                _api.Settings.UpdateMinecraftSettings(updateSettings, (res) => {
                    callback(res);
                });
            }
            catch (Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
            }
        }


        /// <summary>
        /// Asks for game instances with no filter; the typed
        /// CallbackResult&lt;GameInstanceModel[]&gt; reaches the callback as a plain object.
        /// </summary>
        public void getGameInstances(Action<object> callback) {

            _api.GameInstances.GetGameInstances((CallbackResult<GameInstanceModel[]> res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Overload that narrows the query to the given guids; the caller picks it over the
        /// unfiltered version by passing the array.
        /// </summary>
        public void getGameInstances(string[] guids, Action<object> callback) {
            _api.GameInstances.GetGameInstancesByGuid(guids, (CallbackResult<GameInstanceModel[]> res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Filters by numeric game id rather than by instance guid.
        /// </summary>
        public void getGameInstancesByGame(int gameId, Action<object> callback) {
            _api.GameInstances.GetGameInstancesByGame(gameId, (CallbackResult<GameInstanceModel[]> res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Instance-level operations from here on take the instance guid as a string and forward it
        /// unchanged.
        /// </summary>
        public void refreshGameInstance(string guid, Action<object> callback) {
            _api.GameInstances.RefreshGameInstance(guid, (res) => {
                callback(res);
            });
        }

        public void launchGameInstance(string guid, Action<object> callback) {
            _api.GameInstances.LaunchGameInstance(guid, (res) => {
                callback(res);
            });
        }

        public void repairFolderPermissions(string guid, Action<object> callback) {
            _api.GameInstances.RepairFolderPermissions(guid, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Parsing sits in its own try block and returns early on failure, so the API call only
        /// receives a successfully built request. An exception thrown by the
        /// UpdateGameInstanceProperties call itself is outside that try and is not caught here.
        /// </summary>
        public void updateGameInstanceProperties(string guid, object options, Action<object> callback) {
            UpdateGameInstancePropertiesRequest updateOptions = null;
            try {
                // The guid is folded into the request by FromJson rather than passed separately to
                // the API.
                updateOptions = UpdateGameInstancePropertiesRequest.FromJson(options, guid);
            }
            catch(Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
                return;
            }

            _api.GameInstances.UpdateGameInstanceProperties(updateOptions, (CallbackResult<object> res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Forwards only the guid; no options are parsed.
        /// </summary>
        public void resetChildAddonPreferences(string guid, Action<object> callback) {
            _api.GameInstances.ResetChildAddonPreferences(guid, (res) => {
                callback(res);
            });
        }


        /// <summary>
        /// isComprehensive is passed through; ScanStarted and ScanCompleted below also carry an
        /// isComprehensive flag, which they forward to onGamesScanStarted and onGamesScanCompleted.
        /// </summary>
        public void detectGames(bool isComprehensive, Action<object> callback) {
            _api.GameDetection.DetectGames(isComprehensive, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// ScanCompleted below forwards a canceled flag alongside isComprehensive to
        /// onGamesScanCompleted.
        /// </summary>
        public void cancelDetectGames(Action<object> callback) {
            _api.GameDetection.CancelDetectGames((res) => {
                callback(res);
            });
        }

        /// <summary>
        /// The result is typed as CallbackResult&lt;AddGameFromPathResult&gt; and relayed to the
        /// callback as an object.
        /// </summary>
        public void addGameFromPath(string path, Action<object> callback) {
            _api.GameDetection.AddGameFromPath(path, (CallbackResult<AddGameFromPathResult> res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Addon operations are keyed by the game instance guid plus, where a single addon is
        /// targeted, its numeric addon id.
        /// </summary>
        public void getInstalledAddons(string gameInstanceGuid, Action<object> callback) {
            _api.InstalledAddons.GetInstalledAddons(gameInstanceGuid, (CallbackResult<InstalledAddonModel[]> res) => {
                callback(res);
            });
        }

        /// <summary>
        /// addonId and fileId are forwarded unchanged to InstallAddon.
        /// </summary>
        public void installAddon(string gameInstanceGuid, int addonId, int fileId, Action<object> callback) {
            _api.InstalledAddons.InstallAddon(gameInstanceGuid, addonId, fileId, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Calls the API's lowercase updateAddon with the same three arguments installAddon uses;
        /// OnAddonInstallationOrUpdateProgress below separates install progress from update
        /// progress by its updating flag.
        /// </summary>
        public void updateAddon(string gameInstanceGuid, int addonId, int fileId, Action<object> callback) {
            _api.InstalledAddons.updateAddon(gameInstanceGuid, addonId, fileId, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Takes no addon id: which addons are updated is left to the API.
        /// </summary>
        public void updateAllAddons(string gameInstanceGuid, Action<object> callback) {
            _api.InstalledAddons.updateAllAddons(gameInstanceGuid, (res) => {
                callback(res);
            });
        }

        public void uninstallAddon(string gameInstanceGuid, int addonId, Action<object> callback) {
            _api.InstalledAddons.UninstallAddon(gameInstanceGuid, addonId, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// The adapter name and the API name differ: this forwards to DeleteSavedVariables.
        /// </summary>
        public void deleteAddonSavedVariables(string gameInstanceGuid, int addonId, Action<object> callback) {
            _api.InstalledAddons.DeleteSavedVariables(gameInstanceGuid, addonId, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// As in updateGameInstanceProperties, parsing runs in its own try block with an early
        /// return; here FromJson also receives the guid and addon id so the request carries all
        /// three.
        /// </summary>
        public void updateInstalledAddonProperties(string gameInstanceGuid, int addonId, object properties, Action<object> callback) {
            UpdateInstalledAddonPropertiesRequest request = null;
            try {
                request = UpdateInstalledAddonPropertiesRequest.FromJson(properties, gameInstanceGuid, addonId);
            }
            catch (Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
                return;
            }

            // Forwards to the API's lowercase updateAddonProperties; exceptions from this call are
            // outside the try.
            _api.InstalledAddons.updateAddonProperties(request, (res) => {
                callback(res);
            });
        }


        /// <summary>
        /// Uses the generic BaseRequest&lt;UserClientInfo&gt;.FromJson instead of a dedicated
        /// request type; a parse failure is reported through the callback and returns before the
        /// sync API is touched.
        /// </summary>
        public void updateClientSessionInfo(object clientInfoObj, Action<object> callback) {
            UserClientInfo clientInfo = null;
            try { clientInfo = BaseRequest<UserClientInfo>.FromJson(clientInfoObj); }
            catch (Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
                return;
            }

            _api.AddonSync.UpdateClientSessionInfo(clientInfo, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Builds the request from options plus guid, then forwards; exceptions from the
        /// UpdatePreferences call itself are outside the try.
        /// </summary>
        public void syncUpdatePreferences(string guid, object options, Action<object> callback) {
            AddonSyncUpdatePreferencesRequest request = null;
            try {
                request = AddonSyncUpdatePreferencesRequest.FromJson(options, guid);
            }
            catch(Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
                return;
            }

            _api.AddonSync.UpdatePreferences(request, (CallbackResult<object> res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Groups are looked up by numeric game id, not by instance guid.
        /// </summary>
        public void syncGetGroups(int gameId, Action<object> callback) {
            _api.AddonSync.GetGroups(gameId, (CallbackResult<AddonSyncGroupModel[]> res) => {
                callback(res);
            });
        }

        public void syncCreateGroup(string guid, string name, Action<object> callback) {
            _api.AddonSync.CreateGroup(guid, name, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// The request is built in code rather than parsed, yet the whole method is wrapped in try,
        /// so a synchronous exception from JoinGroup is also turned into a failed CallbackResult.
        /// </summary>
        public void syncJoinGroup(string guid, int groupId, bool applySnapshot, Action<object> callback) {
            try {
                var request = new AddonSyncJoinGroupRequest {
                    GameInstanceGuid = guid,
                    GroupId = groupId,
                    ApplySnapshot = applySnapshot
                };

                _api.AddonSync.JoinGroup(request, (res) => {
                    callback(res);
                });
            }
            catch(Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
            }
        }

        public void syncLeaveGroup(string guid, Action<object> callback) {
            _api.AddonSync.LeaveGroup(guid, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Takes both the instance guid and the guid of the computer to remove.
        /// </summary>
        public void syncRemoveComputer(string guid, string computerGuid, Action<object> callback) {
            _api.AddonSync.RemoveComputer(guid, computerGuid, (res) => {
                callback(res);
            });
        }

        public void syncSaveBackup(string guid, Action<object> callback) {
            _api.AddonSync.SaveBackup(guid, (res) => {
                callback(res);
            });
        }

        public void syncApplySnapshot(string guid, Action<object> callback) {
            _api.AddonSync.ApplySnapshot(guid, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Forwards the same pair of guids that syncRemoveComputer takes.
        /// </summary>
        public void syncRestoreBackup(string guid, string computerGuid, Action<object> callback) {
            _api.AddonSync.RestoreBackup(guid, computerGuid, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Needs no arguments besides the callback.
        /// </summary>
        public void syncGetComputerName(Action<object> callback) {
            _api.AddonSync.GetComputerName((res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Calls a method on _api itself rather than on the Minecraft sub-object.
        /// </summary>
        public void minecraftGetTwitchSettings(Action<object> callback) {
            _api.GetTwitchMinecraftSettings((res) => {
                callback(res);
            });
        }

        /// <summary>
        /// refresh is forwarded unchanged.
        /// </summary>
        public void getInstalledJavaVersions(bool refresh, Action<object> callback) {
            _api.Minecraft.GetInstalledJavaVersions(refresh, (res) => {
                callback(res);
            });
        }

        public void minecraftGetInstallState(Action<object> callback) {
            _api.Minecraft.GetInstallState((res) => {
                callback(res);
            });
        }

        /// <summary>
        /// onMinecraftLauncherInstallProgress and onMinecraftLauncherInstallCompleted are raised
        /// from the delegate methods at the end of the class.
        /// </summary>
        public void minecraftStartInstallingLauncher(Action<object> callback) {
            _api.Minecraft.StartInstallingLauncher((res) => {
                callback(res);
            });
        }

        /// <summary>
        /// targetFolder is forwarded unchanged; minecraftChangeLocation below takes the same kind
        /// of argument.
        /// </summary>
        public void minecraftIsValidLocation(string targetFolder, Action<object> callback) {
            _api.Minecraft.IsValidLocation(targetFolder, (res) => {
                callback(res);
            });
        }

        public void minecraftGetDefaultLocation(Action<object> callback) {
            _api.Minecraft.GetDefaultLocation((res) => {
                callback(res);
            });
        }

        /// <summary>
        /// The try covers only the RepairInstallation call, catching exceptions it throws
        /// synchronously before any result is reported.
        /// </summary>
        public void minecraftTaskRepairInstallation(Action<object> callback) {
            try {
                _api.Minecraft.RepairInstallation((res) => {
                    callback(res);
                });
            }
            catch(Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
            }
        }

        public void minecraftChangeLocation(string targetFolder, Action<object> callback) {
            _api.Minecraft.ChangeLocation(targetFolder, (res) => {
                callback(res);
            });
        }

        public void minecraftGetInstances(Action<object> callback) {
            _api.Minecraft.GetInstances((res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Filters instances by numeric modpack id; minecraftGetInstanceByGuid below looks up a
        /// single instance by guid instead.
        /// </summary>
        public void minecraftGetInstancesByModpackId(int modpackId, Action<object> callback) {
            _api.Minecraft.GetInstancesByModpackId(modpackId, (res) => {
                callback(res);
            });
        }

        public void minecraftGetInstanceByGuid(string guid, Action<object> callback) {
            _api.Minecraft.GetInstanceByGuid(guid, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Only the properties object is parsed; the guid goes to the API as a separate argument
        /// rather than being folded into the request as in updateGameInstanceProperties.
        /// </summary>
        public void minecraftUpdateInstanceProperties(string guid, object properties, Action<object> callback) {
            try {
                var updateReq = UpdateMinecraftInstancePropertiesRequest.FromJson(properties);
                _api.Minecraft.UpdateMinecraftInstanceProperties(guid, updateReq, (res) => {
                    callback(res);
                });
            }
            catch(Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
            }
        }

        /// <summary>
        /// The guid selects the instance whose current task is cancelled.
        /// </summary>
        public void minecraftCancelCurrentTask(string guid, Action<object> callback) {
            _api.Minecraft.CancelCurrentInstanceTask(guid, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Unlike the other modpack tasks, creation is keyed by addon id and file id plus a name,
        /// not by an instance guid.
        /// </summary>
        public void minecraftTaskCreateModpack(int addonId, int fileId, string name, Action<object> callback) {
            _api.Minecraft.CreateModpack(addonId, fileId, name, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// asNewInstance is forwarded unchanged along with the guid and target file id.
        /// </summary>
        public void minecraftTaskUpdateModpack(string guid, int fileId, bool asNewInstance, Action<object> callback) {
            _api.Minecraft.UpdateModpack(guid, fileId, asNewInstance, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// deleteBackups is forwarded unchanged.
        /// </summary>
        public void minecraftTaskDeleteModpack(string guid, bool deleteBackups, Action<object> callback) {
            _api.Minecraft.DeleteModpack(guid, deleteBackups, (res) => {
                callback(res);
            });
        }

        public void minecraftTaskDuplicateModpack(string guid, Action<object> callback) {
            _api.Minecraft.DuplicateModpack(guid, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// No guid parameter is taken; everything the API receives comes from the parsed
        /// LaunchMinecraftInstanceRequest, and parse and call share one try.
        /// </summary>
        public void minecraftTaskLaunchInstance(object dataObj, Action<object> callback) {
            try {
                var request = LaunchMinecraftInstanceRequest.FromJson(dataObj);
                _api.Minecraft.LaunchInstance(request, (res) => {
                    callback(res);
                });
            }
            catch(Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
            }
        }

        /// <summary>
        /// Wrapped in try although nothing is parsed, so a synchronous exception from LaunchVanilla
        /// reaches the caller as a failed CallbackResult.
        /// </summary>
        public void minecraftTaskLaunchVanilla(bool terminateRunningProcesses, Action<object> callback) {
            try {
                _api.Minecraft.LaunchVanilla(terminateRunningProcesses, (res) => {
                    callback(res);
                });
            }
            catch (Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
            }
        }

        public void minecraftTaskRepairInstance(string guid, Action<object> callback) {
            _api.Minecraft.RepairMinecraftInstance(guid, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Same parse-then-forward pattern as minecraftTaskLaunchInstance, with parsing and the API
        /// call in one try.
        /// </summary>
        public void minecraftTaskCreateCustomInstance(object dataObj, Action<object> callback) {
            try {
                var request = CreateMinecraftCustomInstanceRequest.FromJson(dataObj);
                _api.Minecraft.CreateCustomInstance(request, (res) => {
                    callback(res);
                });
            }
            catch (Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
            }
        }

        /// <summary>
        /// The zip path is forwarded unchanged, with no parsing and no try.
        /// </summary>
        public void minecraftTaskImportInstance(string sourceZipPath, Action<object> callback) {
            _api.Minecraft.ImportInstance(sourceZipPath, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// The modloader version is passed as a string, unchanged.
        /// </summary>
        public void minecraftUpdateInstanceModloaderVersion(string guid, string version, Action<object> callback) {
            _api.Minecraft.UpdateInstanceModloaderVersion(guid, version, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Sets an installed addon's enabled flag, keyed by instance guid and addon id.
        /// </summary>
        public void minecraftUpdateInstalledAddonEnabled(string guid, int addonId, bool enabled, Action<object> callback) {
            _api.Minecraft.UpdateInstalledAddonEnabled(guid, addonId, enabled, (res) => {
                callback(res);
            });
        }

        /// <summary>
        /// Parsed export options plus a separate guid; parsing and the call share one try.
        /// </summary>
        public void minecraftTaskExportInstance(string guid, object exportData, Action<object> callback) {
            try {
                var request = ExportMinecraftInstanceRequest.FromJson(exportData);
                _api.Minecraft.ExportInstance(guid, request, (res) => {
                    callback(res);
                });
            }
            catch(Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
            }
        }

        /// <summary>
        /// Result is typed as CallbackResult&lt;MinecraftExportItemModel&gt;; there is no try
        /// block.
        /// </summary>
        public void minecraftGetExportTree(string guid, Action<object> callback) {
            _api.Minecraft.GetExportTree(guid, (CallbackResult<MinecraftExportItemModel> res) => {
                callback(res);
            });
        }


        /// <summary>
        /// Result is typed as CallbackResult&lt;string&gt;.
        /// </summary>
        public void minecraftGetInstanceCrashlog(string guid, Action<object> callback) {
            _api.Minecraft.GetInstanceCrashlog(guid, (CallbackResult<string> res) => {
                callback(res);
            });
        }

        /// <summary>
        /// The crash log data is parsed into a SubmitMinecraftInstanceCrashlogRequest and the guid
        /// is passed alongside it.
        /// </summary>
        public void minecraftTaskSubmitInstanceCrashlog(string guid, object crashLogsData, Action<object> callback) {
            try {
                var request = SubmitMinecraftInstanceCrashlogRequest.FromJson(crashLogsData);
                _api.Minecraft.SubmitInstanceCrashlog(guid, request, (res) => {
                    callback(res);
                });
            }
            catch (Exception ex) {
                callback?.Invoke(new CallbackResult(false, ex.Message));
            }
        }

        /// <summary>
        /// Disposes the API first, then clears the events. _api is readonly and never set to null,
        /// so a second Dispose calls _api.Dispose again.
        /// </summary>
        public void Dispose() {
            _api?.Dispose();

            // Assigning null to a field-like event inside its declaring class removes all its
            // handlers at once, so subscribers are released without needing their delegate
            // references.
            onAnalyzingGameInstance = null;
            onInstallAddonTaskProgress = null;
            onGameInstanceDetected = null;
            onGameInstanceAddonDetected = null;
            onGameInstanceAddonUninstalled = null;
            onUpdateAddonTaskProgress = null;
            onAddonTaskCompletion = null;
            onGameInstanceScanStarted = null;
            onGameInstanceScanCompleted = null;
            onGamesScanStarted = null;
            onGamesScanProgress = null;
            onGamesScanCompleted = null;
            onAddonInstanceChanged = null;
            onGameInstanceChanged = null;
            onSyncManagerIsBusyChanged = null;
            onMinecraftInstanceChanged = null;
            onMinecraftInstanceTaskProgressChanged = null;
            onMinecraftInstanceTaskCompleted = null;
            onMinecraftLauncherInstallCompleted = null;
            onMinecraftLauncherInstallProgress = null;
        }

        /// <summary>
        /// A null json yields null settings instead of calling FromJson; init then passes that null
        /// on to the API.
        /// </summary>
        private static InitializationSettings parseInitSettings(object json) {
            if (json == null) return null;
            return InitializationSettings.FromJson(json);
        }

        /// <summary>
        /// Null in, null out; otherwise delegates to AddonsSettings.FromJson.
        /// </summary>
        private static AddonsSettings parseAddonSettings(object addonSettingsJson) {
            AddonsSettings settings = null;
            if (addonSettingsJson != null)
                settings = AddonsSettings.FromJson(addonSettingsJson);

            return settings;
        }

        /// <summary>
        /// Null in, null out; otherwise delegates to MinecraftSettings.FromJson.
        /// </summary>
        private static MinecraftSettings parseMinecraftSettings(object minecraftSettingsJson) {
            MinecraftSettings settings = null;
            if (minecraftSettingsJson != null)
                settings = MinecraftSettings.FromJson(minecraftSettingsJson);

            return settings;
        }


        #region Delegate IGameInstanceDelegate

        /// <summary>
        /// Because of the ?. on gameInstance, a null instance raises the event with null instead of
        /// throwing; otherwise the listener gets the result of ToGameInstanceModel.
        /// </summary>
        public void OnAnalyzingGameInstance(IGameInstance gameInstance) {
            onAnalyzingGameInstance?.Invoke(gameInstance?.ToGameInstanceModel());
        }

        /// <summary>
        /// Same null-tolerant conversion as OnAnalyzingGameInstance, raising
        /// onGameInstanceDetected.
        /// </summary>
        public void OnGameInstanceDetected(IGameInstance gameInstance) {
            onGameInstanceDetected?.Invoke(gameInstance?.ToGameInstanceModel());
        }

        /// <summary>
        /// The ScanComplete delegate method raises the event named onGameInstanceScanCompleted.
        /// </summary>
        public void OnGameInstanceScanComplete(IGameInstance gameInstance) {
            onGameInstanceScanCompleted?.Invoke(gameInstance?.ToGameInstanceModel());
        }

        public void OnGameInstanceScanStarted(IGameInstance gameInstance) {
            onGameInstanceScanStarted?.Invoke(gameInstance?.ToGameInstanceModel());
        }

        #endregion Delegate IGameInstanceDelegate

        #region Delegate IInstalledAddonDelegate

        /// <summary>
        /// The payload is an anonymous object with instance (the owning game instance's model, or
        /// null when addon.GameInstance is null) and details (the addon model).
        /// </summary>
        public void OnGameInstanceAddonDetected(AddonInstance addon) {
            onGameInstanceAddonDetected?.Invoke(new {
                instance = addon.GameInstance?.ToGameInstanceModel(),
                details = addon.ToInstalledAddonModel()
            });
        }

        /// <summary>
        /// Same payload shape as OnGameInstanceAddonDetected, raised on
        /// onGameInstanceAddonUninstalled.
        /// </summary>
        public void OnGameInstanceAddonUninstalled(AddonInstance addon) {
            onGameInstanceAddonUninstalled?.Invoke(new {
                instance = addon.GameInstance?.ToGameInstanceModel(),
                details = addon.ToInstalledAddonModel()
            });
        }

        /// <summary>
        /// reasons and details are passed through as the arrays received, next to the converted
        /// instance.
        /// </summary>
        public void OnGameInstanceChanged(IGameInstance gameInstance, GameInstancesChangedReason[] reasons, string[] details) {
            onGameInstanceChanged?.Invoke(new {
                instance = gameInstance.ToGameInstanceModel(),
                reasons,
                details
            });
        }
        #endregion Delegate IInstalledAddonDelegate

        #region Inteface IAddonsInstallTaskTrackerDelegate

        /// <summary>
        /// One delegate call feeds two events: updating true raises onUpdateAddonTaskProgress,
        /// false raises onInstallAddonTaskProgress, both with the same InstallAddonTaskEventArgs
        /// object.
        /// </summary>
        public void OnAddonInstallationOrUpdateProgress(InstallAddonTaskEventArgs info, bool updating) {
            if (updating)
                onUpdateAddonTaskProgress?.Invoke(info);
            else
                onInstallAddonTaskProgress?.Invoke(info);
        }

        /// <summary>
        /// Completion of installs and updates alike goes to the single onAddonTaskCompletion event,
        /// with the args passed as received.
        /// </summary>
        public void OnAddonTaskFinished(AddonTaskCompletionEventArgs args) {
            onAddonTaskCompletion?.Invoke(args);
        }

        #endregion Inteface IAddonsInstallTaskTrackerDelegate

        #region Delegate IAddonDelegate

        /// <summary>
        /// Because of params, callers can pass any number of reasons; they arrive as an array
        /// (empty when none are given) and are sent alongside the addon model.
        /// </summary>
        public void OnAddonInstanceUpdated(AddonInstance instance, params InstalledAddonsChangedReason[] reasons) {
            onAddonInstanceChanged?.Invoke(new {
                instance = instance.ToInstalledAddonModel(),
                reasons
            });
        }

        #endregion Delegate IAddonDelegate

        #region Delegate IGameManagerDelegate

        /// <summary>
        /// The payload is an object with one member, isComprehensive.
        /// </summary>
        public void ScanStarted(bool isComprehensive) {
            onGamesScanStarted?.Invoke(new {
                isComprehensive
            });
        }
        /// <summary>
        /// The payload carries both isComprehensive and canceled, so a listener can tell a
        /// cancelled scan from a finished one.
        /// </summary>
        public void ScanCompleted(bool isComprehensive, bool canceled) {
            onGamesScanCompleted?.Invoke(new {
                isComprehensive,
                canceled
            });
        }

        #endregion Delegate IGameManagerDelegate

        #region DelegateISyncManagerDelegate

        /// <summary>
        /// Wraps the busy flag in an object rather than passing the bool directly.
        /// </summary>
        public void IsBusyChanged(bool busy) {
            onSyncManagerIsBusyChanged?.Invoke(new {
                busy
            });
        }

        /// <summary>
        /// The event args are nested under an args member rather than passed directly as
        /// OnAddonTaskFinished does, so listeners read the progress through that member.
        /// </summary>
        public void ScanProgress(GameDetectionProgressChangedEventArgs args) {
            onGamesScanProgress?.Invoke(new {
                args
            });
        }

        /// <summary>
        /// IMinecraftDelegate members are implemented explicitly, so they are reachable only
        /// through that interface, not as public methods of the adapter. The model is sent under
        /// the name model here, not instance.
        /// </summary>
        void IMinecraftDelegate.OnMinecraftInstanceChanged(MinecraftInstanceModel instance, MinecraftInstancesChangedReason reason) {
            onMinecraftInstanceChanged?.Invoke(new {
                model = instance,
                reason
            });
        }

        /// <summary>
        /// Bundles guid, instance, reason and details into one anonymous object.
        /// </summary>
        void IMinecraftDelegate.OnMinecraftInstanceTaskProgressChanged(InstallTaskProgressReason reason, string guid, MinecraftInstanceModel instance, InstallTokenModel details) {
            onMinecraftInstanceTaskProgressChanged?.Invoke(new {
                guid,
                instance,
                reason,
                details
            });
        }

        /// <summary>
        /// All seven arguments become members of one anonymous object, so message, errorReason,
        /// name and isVanilla travel alongside the guid and instance.
        /// </summary>
        void IMinecraftDelegate.OnMinecraftInstanceTaskCompleted(InstallTaskCompletionReason reason, string message, string guid, MinecraftInstanceModel instance, InstallTaskErrorReason errorReason, string name, bool isVanilla) {
            onMinecraftInstanceTaskCompleted?.Invoke(new {
                guid,
                instance,
                reason,
                message,
                errorReason,
                name,
                isVanilla
            });
        }

        /// <summary>
        /// The completion args are passed through without wrapping.
        /// </summary>
        void IMinecraftDelegate.OnMinecraftLauncherInstallComplete(MinecraftLauncherInstallCompletedEventArgs reason) {
            onMinecraftLauncherInstallCompleted?.Invoke(reason);
        }

        /// <summary>
        /// Only the InstallTaskProgressReason is passed, unwrapped.
        /// </summary>
        void IMinecraftDelegate.OnMinecraftLauncherInstallProgress(InstallTaskProgressReason reason) {
            onMinecraftLauncherInstallProgress?.Invoke(reason);
        }

        #endregion DelegateISyncManagerDelegate
    }
}
