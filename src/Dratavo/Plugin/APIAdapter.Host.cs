/*
 * Each entry point is async void, so the host cannot await it; it builds one request from its
 * arguments, awaits _safeMediator.SafeSend, and any answer reaches the client only through the
 * callback carried inside the request. A few methods reshape arguments on the way: deleteModpack
 * fixes the backup flag, exportModpack reverses the order of its two values, and
 * getSystemProperties answers at once on the calling thread without building a request.
 */
using System;
using FenlaLia.Contract;
using Dratavo.Domain.Games;
using Dratavo.Plugin.API.Requests.GameInstance;
using Dratavo.Plugin.API.Requests.Games;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.API.Requests.Minecraft.General;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.API.Requests.ModSync;
using Dratavo.Plugin.API.Requests.Mods;

namespace Dratavo.Plugin {
  /// <summary>
  /// The calls the host's ApiMethodInvoker makes that APIAdapter.cs does not hold, in the forms
  /// the invoker calls them: each wraps its arguments and callback in the request its handler
  /// takes and hands it to the mediator, like the methods beside them.
  /// </summary>
  public partial class APIAdapter {
    /// <summary>
    /// The ID array is passed on as given; no filtering or null check happens here.
    /// </summary>
    public async void getGameInstances(string[] gameInstanceIds, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetGameInstancesByIDRequest(gameInstanceIds, callback));
    }

    /// <summary>
    /// The namespace is spelled out so the Mods request type is used even if another imported
    /// namespace declares a type of the same name.
    /// </summary>
    public async void installMod(string gameInstanceGuid, int addonId, int fileId, InstallSource installSource, object extra, Action<object> callback) {
      await _safeMediator.SafeSend(
        new API.Requests.Mods.InstallModRequest(gameInstanceGuid, addonId, fileId, installSource, extra, callback));
    }

    public async void updateMod(string gameInstanceGuid, int addonId, int fileId, object extra, Action<object> callback) {
      await _safeMediator.SafeSend(
        new API.Requests.Mods.UpdateModRequest(gameInstanceGuid, addonId, fileId, extra, callback));
    }

    /// <summary>
    /// The properties object travels unparsed; the Mods handler parses it with FromJson and answers
    /// a parse failure through the callback, with the exception message as the error text.
    /// </summary>
    public async void updateInstalledAddonProperties(string gameInstanceGuid, int addonId, object properties, Action<object> callback) {
      await _safeMediator.SafeSend(
        new API.Requests.Mods.UpdateInstalledAddonPropertiesRequest(gameInstanceGuid, addonId, properties, callback));
    }

    public async void getInstalledMods(string gameInstanceGuid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetInstalledModsRequest(gameInstanceGuid, callback));
    }

    public async void installGamePrerequisites(string gameInstanceGuid, GameId gameId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new InstallGamePrerequisitesRequest(gameInstanceGuid, gameId, callback));
    }

    public async void addGameFromPath(string path, Action<object> callback) {
      await _safeMediator.SafeSend(
        new AddGameFromPathRequest(path, callback));
    }

    public async void detectGame(int gameId, string path, Action<object> callback) {
      await _safeMediator.SafeSend(
        new DetectGameRequest(gameId, path, callback));
    }

    /// <summary>
    /// Backups are kept: the call names only the modpack.
    /// </summary>
    public async void deleteModpack(string modpackId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new DeleteModpackRequest(modpackId, false, callback));
    }

    public async void exportModpack(string operationId, object exportData, Action<object> callback) {
      // The request takes the export data before the operation ID, the reverse of this method's
      // parameter order, so keep that order when editing either side.
      await _safeMediator.SafeSend(
        new ExportModpackRequest(exportData, operationId, callback));
    }

    public async void importModpack(string args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new ImportModpackRequest(args, callback));
    }

    public async void getModpackExportTree(string modpackId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetModpackExportTreeRequest(modpackId, callback));
    }

    public async void enableOrDisableProject(int gameId, string modpackId, int projectId, bool enabled, Action<object> callback) {
      await _safeMediator.SafeSend(
        new EnableOrDisableInstalledProjectRequest(gameId, modpackId, projectId, enabled, callback));
    }

    /// <summary>
    /// The extra argument has no place in the request and is not passed on.
    /// </summary>
    public async void installProjectToModpack(string modpackId, int projectId, int fileId, InstallSource installSource, object extra, Action<object> callback) {
      await _safeMediator.SafeSend(
        new InstallProjectToModpackRequest(modpackId, projectId, fileId, installSource, callback));
    }

    /// <summary>
    /// The whole array goes into a single request with a single callback.
    /// </summary>
    public async void removeProjectsFromModpack(string modpackId, int[] projectIds, Action<object> callback) {
      await _safeMediator.SafeSend(
        new RemoveProjectFromModpackRequest(modpackId, projectIds, callback));
    }

    /// <summary>
    /// The extra argument has no place in the request and is not passed on.
    /// </summary>
    public async void updateProjectInModpack(string modpackId, int projectId, int fileId, object extra, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UpdateProjectInModpackRequest(modpackId, projectId, fileId, callback));
    }

    public async void syncRestoreBackup(string gameInstanceGuid, string computerGuid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new SyncRestoreBackupRequest(gameInstanceGuid, computerGuid, callback));
    }

    public async void getJavaVersionInfo(string selectedJavaVersion, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetJavaVersionInfoRequest(selectedJavaVersion, callback));
    }

    public async void minecraftGetExportTree(string guid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftGetExportTreeRequest(guid, callback));
    }

    public async void minecraftGetInstanceCrashlog(string guid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftGetInstanceCrashlogRequest(guid, callback));
    }

    /// <summary>
    /// The data object is handed on as received; any reading of its contents happens in the
    /// handler.
    /// </summary>
    public async void minecraftTaskCreateCustomInstance(object dataObj, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftTaskCreateCustomInstanceRequest(dataObj, callback));
    }

    public async void minecraftTaskCreateModpack(int projectId, int fileId, string name, InstallSource installSource, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftTaskCreateModpackRequest(projectId, fileId, name, installSource, callback));
    }

    /// <summary>
    /// Unlike deleteModpack, the caller chooses here whether backups are deleted.
    /// </summary>
    public async void minecraftTaskDeleteModpack(string guid, bool deleteBackups, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftTaskDeleteModpackRequest(guid, deleteBackups, callback));
    }

    /// <summary>
    /// Here the GUID comes first in the request, while exportModpack's request takes the export
    /// data first.
    /// </summary>
    public async void minecraftTaskExportInstance(string guid, object exportData, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftTaskExportInstanceRequest(guid, exportData, callback));
    }

    public async void minecraftTaskImportInstance(string args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftTaskImportInstanceRequest(args, callback));
    }

    public async void minecraftTaskLaunchInstance(object dataObj, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftTaskLaunchInstanceRequest(dataObj, callback));
    }

    public async void minecraftTaskSubmitInstanceCrashlog(string guid, object crashLogsData, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftTaskSubmitInstanceCrashlogRequest(guid, crashLogsData, callback));
    }

    public async void minecraftTaskUpdateModpack(string guid, int fileId, bool asNewInstance, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftTaskUpdateModpackRequest(guid, fileId, asNewInstance, callback));
    }

    /// <summary>
    /// Addresses the addon by instance GUID and project ID only, whereas enableOrDisableProject
    /// also carries a game ID and a modpack ID.
    /// </summary>
    public async void minecraftUpdateInstalledAddonEnabled(string guid, int projectId, bool enabled, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftUpdateInstalledAddonEnabledRequest(guid, projectId, enabled, callback));
    }

    /// <summary>
    /// As with updateInstalledAddonProperties, the properties object is passed on unparsed.
    /// </summary>
    public async void minecraftUpdateInstanceProperties(string guid, object properties, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftUpdateInstancePropertiesRequest(guid, properties, callback));
    }

    /// <summary>
    /// The handler calls back with success as soon as DuplicateModpack returns, without awaiting
    /// anything.
    /// </summary>
    public async void minecraftTaskDuplicateModpack(string guid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftTaskDuplicateModpackRequest(guid, callback));
    }

    /// <summary>
    /// The flag is carried to the handler, which awaits LaunchVanillaAsync with it and calls back
    /// with success only after that completes.
    /// </summary>
    public async void minecraftTaskLaunchVanilla(bool terminateRunningProcesses, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftTaskLaunchVanillaRequest(terminateRunningProcesses, callback));
    }

    /// <summary>
    /// The flag reaches the handler, which awaits RepairInstallationAsync with it before calling
    /// back.
    /// </summary>
    public async void minecraftTaskRepairInstallation(bool terminateRunningProcesses, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftTaskRepairInstallationRequest(terminateRunningProcesses, callback));
    }

    /// <summary>
    /// No request or handler of the agent serves this call; it answers with a failure that
    /// names the call.
    /// </summary>
    public void getSystemProperties(Action<object> callback) => NotServed(nameof(getSystemProperties), callback);

    /// <summary>
    /// Calls back synchronously on the caller's thread with a failure whose error text is the call
    /// name followed by a fixed phrase, for example "getSystemProperties is not served by this
    /// agent"; the third field stays empty.
    /// </summary>
    private static void NotServed(string name, Action<object> callback) {
      callback(new CallbackResult(false, name + " is not served by this agent", ""));
    }
  }
}
