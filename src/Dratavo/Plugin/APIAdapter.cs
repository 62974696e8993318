/*
 * Connects a UI host to the backend in both directions. Calls from the UI go through the lowercase
 * entry points: each one packs its arguments and callback into a request object and sends it with
 * the safe mediator. shutdown is the exception and runs through the exclusive request executor.
 * Answers reach the UI only through the callback. Backend notifications come in through the
 * delegate and notification interfaces; each On or Raise method maps domain objects to UI models
 * with the installed-mods service, the model mapper or the mapper extensions, then invokes one
 * Action<object> event. All services come from a PluginBootstrapper built in the constructor, and
 * shutdown sends its request before Dispose clears most events and disposes that bootstrapper.
 */
using Dratavo.AppService.Mods;
using FenlaLia.Contract;
using FenlaLia.Contract.Agent;
using FenlaLia.Contract.Collection;
using FenlaLia.Contract.Games;
using FenlaLia.Contract.Games.Scan;
using FenlaLia.Contract.Instance;
using FenlaLia.Contract.Modpack;
using FenlaLia.Contract.Operation;
using FenlaLia.Contract.Project;
using FenlaLia.Contract.Project.Operation;
using Dratavo.Domain;
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Logging;
using Dratavo.Plugin;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Discord;
using Dratavo.Plugin.API.Requests.GameInstance;
using Dratavo.Plugin.API.Requests.Games;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.API.Requests.Lifecycle;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.API.Requests.Minecraft.Launch;
using Dratavo.Plugin.API.Requests.Minecraft.Launcher;
using Dratavo.Plugin.API.Requests.Minecraft.Modloader;
using Dratavo.Plugin.API.Requests.Minecraft.Server;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.API.Requests.ModSync;
using Dratavo.Plugin.API.Requests.Network;
using Dratavo.Plugin.API.Requests.Project;
using Dratavo.Plugin.API.Requests.Project.Operation;
using Dratavo.Plugin.API.Requests.RegistryRegister;
using Dratavo.Plugin.API.Requests.Settings;
using Dratavo.Plugin.Mappers.Extensions;
using Dratavo.Plugin.Request;
using Dratavo.Radium;
using Dratavo.Radium.AddonSync;
using Dratavo.Radium.Addons;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.Games;
using Dratavo.TechService;
using MediatR;
using Sentry;
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using OperationCompletionReason = Dratavo.Domain.Projects.Operation.OperationCompletionReason;
using OperationErrorReason = Dratavo.Domain.Projects.Operation.OperationErrorReason;
using InstallSource = Dratavo.Domain.Games.InstallSource;

namespace Dratavo.Plugin {
  /// <summary>
  /// Adapter the UI host holds: each lowercase method wraps its arguments and callback in a request
  /// object and hands it to the mediator, and each Raise/On method turns a backend notification
  /// into one of the onX events below. The class is the delegate for several backend interfaces at
  /// once, so it is passed to the bootstrapper as "this" before any field is set.
  /// </summary>
  public partial class APIAdapter :
    IAgentApi, IAgentEvents, Domain.Events.IAgentNotifications, IDratavoDelegate, IGameInstanceDatabaseDelegate, ISyncManagerDelegate, AppService.IMinecraftDelegate, IDisposable {
    /// <summary>
    /// Every event carries a single object payload, usually an anonymous type, so the property
    /// names inside each "new { ... }" are what the UI reads; renaming a local that feeds an
    /// anonymous member changes the payload shape.
    /// </summary>
    public event Action<object> onInitialized;
    /// <summary>
    /// This event and the four below it, through onProjectOperationsDeleted, do not carry anonymous
    /// objects. They carry event-args classes produced by _modelMapper, so their payload shape
    /// comes from those classes and the mapper configuration, not from code in this file.
    /// </summary>
    public event Action<object> onProjectOperationProgress;
    public event Action<object> onProjectOperationCompleted;
    public event Action<object> onOperationProgress;
    public event Action<object> onProjectOperationChanged;
    public event Action<object> onProjectOperationsDeleted;
    public event Action<object> onGameInstanceAddonDetected;
    /// <summary>
    /// Both RaiseProjectInstanceChanged overloads raise this event with the same { instance,
    /// collection } shape. The payload therefore does not show whether the change came from an
    /// AddonInstance or from another ProjectInstance; only collection.type can hint at it.
    /// </summary>
    public event Action<object> onProjectInstanceChanged;
    /// <summary>
    /// Two paths raise this event: OnGameInstanceAddonUninstalled and RaiseProjectUninstalled. Both
    /// pass a ProjectUninstalledClientEvent object rather than an anonymous type, so its properties
    /// are those of that class.
    /// </summary>
    public event Action<object> onProjectUninstalled;
    public event Action<object> onAnalyzingGameInstance;
    /// <summary>
    /// OnGameInstanceDetected never raises this event for a Minecraft instance. Those instances are
    /// reported through onModpackDetected instead, so a UI listening only here will not see them.
    /// </summary>
    public event Action<object> onGameInstanceDetected;
    /// <summary>
    /// The reasons and details arrays are placed in the payload exactly as the delegate received
    /// them. Any pairing between the two arrays, or a null array, is passed through to the UI
    /// unchanged.
    /// </summary>
    public event Action<object> onGameInstanceChanged;
    public event Action<object> onGameInstanceScanStarted;
    public event Action<object> onGameInstanceScanCompleted;
    /// <summary>
    /// The games-scan trio works together. Started and completed both carry isComprehensive, which
    /// lets the UI match them. Progress nests its data one level deeper, under progressEvent.
    /// </summary>
    public event Action<object> onGamesScanStarted;
    public event Action<object> onGamesScanProgress;
    public event Action<object> onGamesScanCompleted;
    public event Action<object> onModpackInstalled;
    public event Action<object> onModpackInstallationFailed;
    public event Action<object> onModpackDeleted;
    /// <summary>
    /// Raised directly through RaiseModpackDetected and also from OnGameInstanceDetected for
    /// Minecraft instances. In that second case modpackId is the instance Guid as a string, and
    /// both paths use the same { modpackId } shape.
    /// </summary>
    public event Action<object> onModpackDetected;
    public event Action<object> onModpackChanged;
    public event Action<object> onInstalledProjectChanged;
    public event Action<object> onModpackLaunched;
    public event Action<object> onModpackScreenshotsChanged;
    /// <summary>
    /// Raised only from IsBusyChanged, the ISyncManagerDelegate callback. The bool is wrapped as {
    /// busy } rather than sent as a bare value.
    /// </summary>
    public event Action<object> onSyncManagerIsBusyChanged;
    /// <summary>
    /// Unlike most events here, the payload is a bare bool from RaiseNetworkStatusChanged, not an
    /// object with named properties.
    /// </summary>
    public event Action<object> onNetworkStatusChanged;
    /// <summary>
    /// The four Minecraft events are raised only from explicit IMinecraftDelegate implementations.
    /// The two launcher events pass their single argument through as the whole payload.
    /// </summary>
    public event Action<object> onMinecraftInstanceTaskProgressChanged;
    public event Action<object> onMinecraftInstanceTaskCompleted;
    public event Action<object> onMinecraftLauncherInstallCompleted;
    public event Action<object> onMinecraftLauncherInstallProgress;
    /// <summary>
    /// Both process events carry the process id as id, so the UI can tie output chunks and the exit
    /// notice to the same process.
    /// </summary>
    public event Action<object> onProcessOutputReceived;
    public event Action<object> onProcessExited;
    /// <summary>
    /// Raised only through RaiseExportModpackCompleted and RaiseGamePrerequisitesInstallCompleted
    /// respectively. Neither of these two events is set to null in Dispose.
    /// </summary>
    public event Action<object> onExportModpackCompleted;
    public event Action<object> onGamePrerequisitesInstallCompleted;

    /// <summary>
    /// Converts AddonInstance and ProjectInstance objects to installed-mod models in the
    /// notification methods. When that conversion returns null, those methods either skip the event
    /// or send a partial one, depending on the method.
    /// </summary>
    private readonly IInstalledModsAppService _installedModsAppService;
    /// <summary>
    /// Read only by shutdown and ShutdownAsync. Every other entry point uses _safeMediator instead.
    /// </summary>
    private readonly IExclusiveRequestExecutor _requestExecutor;
    /// <summary>
    /// Carries every UI request except shutdown. SafeSend is used from the entry points, and Send
    /// only from ShutdownAsync.
    /// </summary>
    private readonly ISafeMediator _safeMediator;
    /// <summary>
    /// Used only by the RaiseProject*Event and RaiseOperationProgressEvent methods, which turn
    /// domain operation events into the client event-args classes.
    /// </summary>
    private readonly Model.Mapping.IModelMapper _modelMapper;
    /// <summary>
    /// Kept as a field so Dispose can dispose it after the events are cleared. The other four
    /// fields are read from its properties once, in the constructor.
    /// </summary>
    private readonly PluginBootstrapper _pluginBootstrapper;

    /// <summary>
    /// The parameterless constructor always initializes Sentry; tests or hosts that must not report
    /// errors use the bool overload with false.
    /// </summary>
    public APIAdapter() : this(true) { }

    public APIAdapter(bool shouldInitializeSentry) {
      // Bootstrap receives this adapter while the readonly fields are still null, so any delegate
      // callback raised during bootstrap that reaches a method using _installedModsAppService or
      // _modelMapper would hit a null field. The fields are copied only after Bootstrap returns.
      _pluginBootstrapper = new PluginBootstrapper();
      // shouldInitializeSentry is forwarded unchanged. The bootstrapper, not the adapter, decides
      // what happens with Sentry for either value.
      _pluginBootstrapper.Bootstrap(this, shouldInitializeSentry);
      // These four fields are set once from the bootstrapper's properties after Bootstrap returns.
      // Because they are readonly, they keep those instances for the adapter's lifetime, even
      // after Dispose.
      _installedModsAppService = _pluginBootstrapper.InstalledModsAppService;
      _requestExecutor = _pluginBootstrapper.RequestExecutor;
      _safeMediator = _pluginBootstrapper.SafeMediator;
      _modelMapper = _pluginBootstrapper.ModelMapper;
    }

    #region Lifecycle Events

    /// <summary>
    /// UI entry points are async void so the host can call them without awaiting; results go back
    /// only through the callback, and an exception escaping SafeSend would not reach the caller.
    /// SafeSend is the path every UI call uses here, while ShutdownAsync uses Send directly.
    /// </summary>
    public async void init(object initializationSettingsJson, Action<object> callback) {
      // The settings arrive as an untyped object, and only the InitRequest handler reads them. As
      // async void, init gives the host nothing to await, so completion is known only when the
      // callback runs.
      await _safeMediator.SafeSend(new InitRequest(initializationSettingsJson, callback));
    }

    public async void getAgentState(Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetAgentStateRequest(callback));
    }

    /// <summary>
    /// Shutdown goes through the exclusive request executor rather than the mediator, so the
    /// callback is driven by the executor once ShutdownAsync finishes.
    /// </summary>
    public async void shutdown(Action<object> callback) {
      // Unlike every other entry point, no request object is built here. The callback goes
      // straight to the executor alongside a lambda that awaits ShutdownAsync, which puts
      // ShutdownAsync's outcome in the executor's hands.
      await _requestExecutor.ExecuteAsync(async () => {
        await ShutdownAsync();
      }, callback);
    }

    /// <summary>
    /// Order matters: the shutdown request is sent first while the bootstrapper and its services
    /// are still alive, and only then is Dispose run, which disposes the bootstrapper. Reversing
    /// these would send the request into disposed services.
    /// </summary>
    public async Task ShutdownAsync() {
      // Send, unlike SafeSend, is awaited here, so a failure in the shutdown request propagates
      // out of ShutdownAsync and Dispose is then not reached.
      await _safeMediator.Send(new ShutdownRequest());
      // Dispose is run through the executor with a label so it is serialized with other exclusive
      // work instead of racing a request that is still executing.
      await _requestExecutor.ExecuteAsync(() => {
        Dispose();
      }, "ShutdownAsync");
    }

    public async void runningTasksCount(Action<object> callback) {
      await _safeMediator.SafeSend(
        new RunningTasksCountRequest(callback: callback));
    }

    #endregion

    #region Settings

    /// <summary>
    /// The four update*Settings methods take the settings as an untyped object and differ only in
    /// their request type. That request type is what makes the mediator pick a different handler.
    /// </summary>
    public async void updateAddonsSettings(object settings, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UpdateAddonSettingsRequest(settings, callback));
    }

    public async void updateAdvancedSettings(object settings, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UpdateAdvancedSettingsRequest(settings, callback));
    }

    public async void updateMinecraftSettings(object settings, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UpdateMinecraftSettingsRequest(settings, callback));
    }

    public async void updateGamesSettings(object settings, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UpdateGamesSettingsRequest(settings, callback));
    }

    public async void getAppContentPath(Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetAppContentPathRequest(callback));
    }

    #endregion

    #region File IO

    public async void getDrives(Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetDrivesRequest(callback));
    }

    /// <summary>
    /// Folder and file paths in this region are forwarded without any check. An empty, relative or
    /// non-existent path reaches the handler exactly as the UI sent it.
    /// </summary>
    public async void createFolder(string folder, Action<object> callback) {
      await _safeMediator.SafeSend(
        new CreateFolderRequest(folder, callback));
    }

    public async void copyFolder(string source, string destination, Action<object> callback) {
      await _safeMediator.SafeSend(
        new CopyFolderRequest(source, destination, callback));
    }

    public async void moveFolder(string source, string destination, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MoveFolderRequest(source, destination, callback));
    }

    /// <summary>
    /// Takes the same arguments as moveFolder. Only the request type differs, so the retry
    /// behavior, including how many attempts and how long between them, lives entirely in its
    /// handler.
    /// </summary>
    public async void moveDirectoryWithRetries(string source, string destination, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MoveDirectoryWithRetriesRequest(source, destination, callback));
    }

    public async void deleteFolder(string folderPath, Action<object> callback) {
      await _safeMediator.SafeSend(
        new DeleteFolderRequest(folderPath, callback));
    }

    /// <summary>
    /// The UI passes a plain int; it is cast to FolderType without a range check, so an int that
    /// matches no member still reaches the handler as that numeric value.
    /// </summary>
    public async void getSpecialFolder(int folderType, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetSpecialFolderRequest((FolderType)folderType, callback));
    }

    /// <summary>
    /// Methods in this file that take an object args parameter forward that object as received. Its
    /// property names are read by the request or its handler, not here, so changing what the UI
    /// sends means changing that request type.
    /// </summary>
    public async void copyFile(object copyFileArgs, Action<object> callback) {
      await _safeMediator.SafeSend(
        new CopyFileRequest(copyFileArgs, callback));
    }

    public async void writeFileBytes(object writeFileBytesArgs, Action<object> callback) {
      await _safeMediator.SafeSend(
        new WriteFileBytesRequest(writeFileBytesArgs, callback));
    }

    public async void renameFile(string source, string destination, Action<object> callback) {
      await _safeMediator.SafeSend(
        new RenameFileRequest(source, destination, callback));
    }

    public async void replaceFile(string source, string destination, Action<object> callback) {
      await _safeMediator.SafeSend(
        new ReplaceFileRequest(source, destination, callback));
    }

    public async void deleteFile(string filePath, Action<object> callback) {
      await _safeMediator.SafeSend(
        new DeleteFileRequest(filePath, callback));
    }

    public async void readFile(string filePath, Action<object> callback) {
      await _safeMediator.SafeSend(
        new ReadFileRequest(filePath, callback));
    }

    public async void appendFile(string filePath, string content, Action<object> callback) {
      await _safeMediator.SafeSend(
        new AppendFileRequest(filePath, content, callback));
    }

    public async void extractFile(object extractFileArgs, Action<object> callback) {
      await _safeMediator.SafeSend(
        new ExtractFileRequest(extractFileArgs, callback));
    }

    public async void downloadFile(object downloadFileArgs, Action<object> callback) {
      await _safeMediator.SafeSend(
        new DownloadFileRequest(downloadFileArgs, callback));
    }

    public async void uploadFile(object uploadFileArgs, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UploadFileRequest(uploadFileArgs, callback));
    }

    public async void putFile(object putFileArgs, Action<object> callback) {
      await _safeMediator.SafeSend(
        new PutFileRequest(putFileArgs, callback));
    }

    /// <summary>
    /// Same unchecked int-to-enum cast as getSpecialFolder, here for HashAlgorithmType.
    /// </summary>
    public async void getFileHash(string filePath, int hashType, Action<object> callback) {
      await _safeMediator.SafeSend(
        new HashFileRequest(filePath, (HashAlgorithmType)hashType, callback));
    }

    public async void getFileInfo(string filePath, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetFileInfoRequest(filePath, callback));
    }

    public async void getDirectoryInfo(string dirPath, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetDirectoryInfoRequest(dirPath, callback));
    }

    public async void isFolderLocked(string folderPath, Action<object> callback) {
      await _safeMediator.SafeSend(
        new IsFolderLockedRequest(folderPath, callback));
    }

    public async void getDriveInfo(string path, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetDriveInfoRequest(path, callback));
    }

    /// <summary>
    /// All four strings are positional and of the same type. Swapping linkName and shortcutPath at
    /// a call site still compiles and reaches the handler unnoticed, so keep the order linkName,
    /// shortcutPath, destination, iconFilePath.
    /// </summary>
    public async void createShortcut(string linkName, string shortcutPath, string destination, string iconFilePath, Action<object> callback) {
      await _safeMediator.SafeSend(
        new CreateShortcutRequest(linkName, shortcutPath, destination, iconFilePath, callback));
    }

    public async void createZip(object createZipArgs, Action<object> callback) {
      await _safeMediator.SafeSend(
        new CreateZipRequest(createZipArgs, callback));
    }

    public async void zipFolder(object zipFolderArgs, Action<object> callback) {
      await _safeMediator.SafeSend(
        new ZipFolderRequest(zipFolderArgs, callback));
    }

    #endregion

    #region Process IO

    public async void getHiddenDirectories(string rootPath, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetHiddenDirectoriesRequest(rootPath, callback));
    }

    public async void runProcess(object runProcessArgs, Action<object> callback) {
      await _safeMediator.SafeSend(
        new RunProcessRequest(runProcessArgs, callback));
    }

    /// <summary>
    /// killProcess, processExists and getProcessInfo all take the raw process id. A pid that has
    /// already exited or been reused is a case the handler must report through the callback.
    /// </summary>
    public async void killProcess(int processId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new KillProcessRequest(processId, callback));
    }

    public async void processExists(int processId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new ProcessExistsRequest(processId, callback));
    }

    public async void getProcessInfo(int processId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetProcessInfoRequest(processId, callback));
    }

    public async void getProcessesByName(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetProcessesByNameRequest(args, callback));
    }

    public async void getProcessesCommandLineByName(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetProcessesCommandLineByNameRequest(args, callback));
    }

    public async void getProcessCommandLineById(int pid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetProcessCommandLineByIdRequest(pid, callback));
    }

    public async void convertImageToIcon(string imagePath, string iconPath, Action<object> callback) {
      await _safeMediator.SafeSend(
        new ConvertImageToIconRequest(imagePath, iconPath, callback));
    }

    /// <summary>
    /// POST carries a body and content type; headersJson is passed as received for the handler to
    /// read.
    /// </summary>
    public async void httpPostRequest(string requestUri, string content, string contentType, object headersJson, Action<object> callback) {
      // HttpRequest serves both GET and POST; the HttpMethod value passed first tells the handler
      // which one to issue. headersJson here and headers in httpGetRequest fill the same
      // constructor slot.
      await _safeMediator.SafeSend(new HttpRequest(
        HttpMethod.Post,
        requestUri,
        content,
        contentType,
        headersJson,
        callback));
    }

    /// <summary>
    /// GET sends no body, so content and contentType are explicitly null.
    /// </summary>
    public async void httpGetRequest(string requestUri, object headers, Action<object> callback) {
      await _safeMediator.SafeSend(new HttpRequest(
        HttpMethod.Get,
        requestUri,
        content: null,
        contentType: null,
        headers,
        callback));
    }

    /// <summary>
    /// Both payloads cross the UI boundary as base64 strings; timeoutMs is in milliseconds.
    /// </summary>
    public async void tcpTransact(string host, int port, string requestBase64, string followUpBase64, int timeoutMs, Action<object> callback) {
      // Neither port nor timeoutMs is range-checked before the request is built. A zero or
      // negative value reaches the handler as given.
      await _safeMediator.SafeSend(
        new TcpTransactRequest(host, port, requestBase64, followUpBase64, timeoutMs, callback));
    }

    #endregion

    #region Modpack

    public async void getModpacks(int gameId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetModpacksRequest(gameId, callback));
    }

    public async void getModpack(string modpackId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetModpackRequest(modpackId, callback));
    }

    /// <summary>
    /// Takes an install path, while removeInstanceFromStore takes a modpack id. Deleting the files
    /// and removing the stored instance are separate requests, and the adapter never issues one as
    /// part of the other.
    /// </summary>
    public async void deleteInstanceFiles(string installPath, Action<object> callback) {
      await _safeMediator.SafeSend(
        new DeleteInstanceFilesRequest(installPath, callback));
    }

    public async void removeInstanceFromStore(string modpackId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new RemoveInstanceFromStoreRequest(modpackId, callback));
    }

    /// <summary>
    /// instancesToKeep is forwarded unchanged; what zero or a negative count does is decided by the
    /// handler.
    /// </summary>
    public async void trimInstanceBackups(string modpackId, int instancesToKeep, Action<object> callback) {
      await _safeMediator.SafeSend(
        new TrimInstanceBackupsRequest(modpackId, instancesToKeep, callback));
    }


    /// <summary>
    /// Each internal* method is one independent request. The adapter keeps no state between them,
    /// so any order these calls need, such as a prepare step before its matching complete step,
    /// must be kept by the caller.
    /// </summary>
    public async void internalCreateInstance(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new InternalCreateInstanceRequest(args, callback));
    }

    public async void internalSaveInstanceToDisk(Action<object> callback) {
      await _safeMediator.SafeSend(
        new InternalSaveInstanceToDiskRequest(callback));
    }

    public async void internalDeleteInstance(string instanceId, string operationId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new InternalDeleteInstanceRequest(instanceId, operationId, callback));
    }

    public async void installProjectsBatch(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new InstallProjectsBatchRequest(args, callback));
    }

    public async void launchModpack(string modpackId, string gameInstanceId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new LaunchModpackRequest(modpackId, gameInstanceId, callback));
    }

    public async void getZipEntries(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetZipEntriesRequest(args, callback));
    }

    public async void readZipEntry(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new ReadZipEntryRequest(args, callback));
    }

    /// <summary>
    /// The public name and the request class differ here (internalCreateMcInstance against
    /// CreateMcInstanceRequest). When tracing this call to its handler, search by the request type.
    /// </summary>
    public async void internalCreateMcInstance(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new CreateMcInstanceRequest(args, callback));
    }

    public async void internalResolveModLoaderVersion(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new ResolveModLoaderVersionRequest(args, callback));
    }

    public async void internalRunModpackInstallerForImport(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new RunModpackInstallerForImportRequest(args, callback));
    }

    public async void internalMcSaveInstanceToDisk(string instanceId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new McSaveInstanceToDiskRequest(instanceId, callback));
    }

    public async void internalSetInstanceInstallActive(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new SetInstanceInstallActiveRequest(args, callback));
    }

    public async void internalResolveMcInstancePaths(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new ResolveMcInstancePathsRequest(args, callback));
    }

    /// <summary>
    /// The internalMcUpdate* methods each forward their own args object. Nothing in the adapter
    /// ties a prepare call to the later backup, install, metadata or complete calls, so passing the
    /// right ids between steps is the caller's job.
    /// </summary>
    public async void internalMcUpdatePrepare(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McUpdatePrepareRequest(args, callback));
    }

    public async void internalMcUpdateGetAddonFile(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McUpdateGetAddonFileRequest(args, callback));
    }

    public async void internalMcUpdateBackupInstance(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McUpdateBackupInstanceRequest(args, callback));
    }

    public async void internalMcUpdateReadInstalledPackProjects(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McUpdateReadInstalledPackProjectsRequest(args, callback));
    }

    public async void internalMcUpdateDeleteOverrides(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McUpdateDeleteOverridesRequest(args, callback));
    }

    public async void internalMcUpdateInstallAddon(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McUpdateInstallAddonRequest(args, callback));
    }

    public async void internalMcUpdateInstallModpack(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McUpdateInstallModpackRequest(args, callback));
    }

    public async void internalMcUpdateApplyMetadata(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McUpdateApplyMetadataRequest(args, callback));
    }

    public async void internalMcUpdateComplete(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McUpdateCompleteRequest(args, callback));
    }

    /// <summary>
    /// The Mc install methods follow the same pattern as the update ones: separate requests with no
    /// shared state in the adapter. Cancellation cleanup is a request of its own that the caller
    /// must send.
    /// </summary>
    public async void internalMcInstallPrepare(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McInstallPrepareRequest(args, callback));
    }

    public async void internalMcInstallModpack(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McInstallModpackRequest(args, callback));
    }

    public async void internalMcInstallCancelCleanup(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McInstallCancelCleanupRequest(args, callback));
    }

    public async void internalModpackInstallPrepare(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new ModpackInstallPrepareRequest(args, callback));
    }

    public async void internalCreateCustomInstance(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new CreateCustomInstanceRequest(args, callback));
    }

    public async void internalModpackUpdatePrepare(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new ModpackUpdatePrepareRequest(args, callback));
    }

    public async void internalGetModpackFile(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new GetModpackFileRequest(args, callback));
    }

    public async void internalBackupModpackInstance(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new BackupModpackInstanceRequest(args, callback));
    }

    public async void internalSetModpackInstalledFile(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new SetModpackInstalledFileRequest(args, callback));
    }

    public async void internalRestoreModpackInstance(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new RestoreModpackInstanceRequest(args, callback));
    }

    public async void internalDeleteModpackBackup(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new DeleteModpackBackupRequest(args, callback));
    }

    public async void internalMcLaunchGetLayout(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McLaunchGetLayoutRequest(args, callback));
    }

    public async void internalMcLaunchValidateVersion(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McLaunchValidateVersionRequest(args, callback));
    }


    /// <summary>
    /// These minecraft* methods lack the internal prefix but follow the same pattern. Each maps to
    /// an Mc* request class whose name differs from the method name.
    /// </summary>
    public async void minecraftApplyForgeHotfix(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McApplyForgeHotfixRequest(args, callback));
    }

    public async void minecraftWriteVersionJsonFields(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McWriteVersionJsonFieldsRequest(args, callback));
    }

    public async void minecraftInjectJarArchive(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McInjectJarArchiveRequest(args, callback));
    }

    public async void minecraftStartLauncher(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McStartLauncherRequest(args, callback));
    }

    public async void internalMcLaunchReportStep(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McLaunchReportStepRequest(args, callback));
    }

    public async void internalMcLaunchReportProgress(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McLaunchReportProgressRequest(args, callback));
    }

    public async void minecraftIsCmdAutorunSet(Action<object> callback) {
      // This request takes no arguments from the UI, so null fills the args slot of the request
      // constructor.
      await _safeMediator.SafeSend(new McIsCmdAutorunSetRequest(null, callback));
    }

    public async void internalMcLaunchComplete(object args, Action<object> callback) {
      await _safeMediator.SafeSend(new McLaunchCompleteRequest(args, callback));
    }

    public async void internalGetAvailableInstancePath(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetAvailableInstancePathRequest(args, callback));
    }

    public async void internalDuplicateMcInstanceFile(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new DuplicateMcInstanceFileRequest(args, callback));
    }

    public async void internalImportMcInstanceFromPath(string installPath, Action<object> callback) {
      await _safeMediator.SafeSend(
        new ImportMcInstanceFromPathRequest(installPath, callback));
    }

    public async void resolveModloaderApiMod(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new ResolveModloaderApiModRequest(args, callback));
    }

    public async void refreshInstalledFileAvailability(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new RefreshInstalledFileAvailabilityRequest(args, callback));
    }

    /// <summary>
    /// Cancellation is itself an ordinary request sent through SafeSend. It is dispatched like any
    /// other call and does not touch a running task from this class.
    /// </summary>
    public async void cancelModpackTask(string instanceId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new CancelModpackTaskRequest(instanceId, callback));
    }

    public async void createModpack(object dataObj, Action<object> callback) {
      await _safeMediator.SafeSend(
        new CreateModpackRequest(dataObj, callback));
    }

    /// <summary>
    /// The method and request names differ (changeProjectsLockedState against
    /// UpdateInstalledProjectLockedStateRequest), and so do several others in this file, such as
    /// uninstallAddons and UninstallProjectsRequest. Trace each one by the request type it
    /// constructs.
    /// </summary>
    public async void changeProjectsLockedState(object dataObj, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UpdateInstalledProjectLockedStateRequest(dataObj, callback));
    }

    public async void updateInstalledProjectsProperties(object dataObj, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UpdateInstalledProjectPropertiesRequest(dataObj, callback));
    }

    #endregion

    #region Discord

    /// <summary>
    /// Updating the presence data and switching it on or off are independent requests. The adapter
    /// does not block an update while presence is disabled.
    /// </summary>
    public async void updateDiscordRichPresence(object dataObj, Action<object> callback) {
      await _safeMediator.SafeSend(new UpdateDiscordRichPresenceRequest(dataObj, callback));
    }

    public async void enableDiscordRichPresence(bool enable, Action<object> callback) {
      await _safeMediator.SafeSend(new EnableDiscordRichPresenceRequest(enable, callback));
    }

    #endregion

    #region Game Instances

    public async void changeModpackProperties(string modpackId, object properties, Action<object> callback) {
      await _safeMediator.SafeSend(
        new ChangeModpackPropertiesRequest(modpackId, properties, callback));
    }

    public async void downloadProjectFile(string instanceId, int modId, int fileId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new DownloadProjectFileRequest(instanceId, modId, fileId, callback));
    }

    public async void getGameInstances(Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetGameInstancesRequest(callback));
    }

    /// <summary>
    /// The guid array is forwarded as is. A null or empty array, or duplicate ids, reach the
    /// handler unchanged.
    /// </summary>
    public async void getGameInstancesByIds(string[] guids, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetGameInstancesByIDRequest(guids, callback));
    }

    public async void getGameInstancesByGame(int gameId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetGameInstancesByGameRequest(gameId, callback));
    }

    /// <summary>
    /// The guid-based instance calls below all send the instance Guid as a string. Parsing it and
    /// handling an unknown id are left to each handler.
    /// </summary>
    public async void scanGameInstance(string guid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new ScanGameInstanceRequest(guid, callback));
    }

    public async void refreshGameInstance(string guid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new RefreshGameInstanceRequest(guid, callback));
    }

    public async void launchGameInstance(string guid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new LaunchGameInstanceRequest(guid, callback));
    }

    public async void repairFolderPermissions(string guid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new RepairFolderPermissionsRequest(guid, callback));
    }

    public async void updateGameInstanceProperties(string guid, object options, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UpdateGameInstancePropertiesRequest(guid, options, callback));
    }

    #endregion

    #region Games Scanning

    /// <summary>
    /// storageDrivesJson arrives untyped. cancelDetectGames is a separate request, so any link
    /// between a running scan and its cancel lives in the handlers, not here.
    /// </summary>
    public async void detectGames(bool isComprehensive, object storageDrivesJson, Action<object> callback) {
      await _safeMediator.SafeSend(
        new DetectGamesRequest(isComprehensive, storageDrivesJson, callback));
    }

    public async void cancelDetectGames(Action<object> callback) {
      await _safeMediator.SafeSend(
        new CancelDetectGamesRequest(callback));
    }

    public async void detectGameFromPath(object dataObj, Action<object> callback) {
      await _safeMediator.SafeSend(
        new DetectGameFromPathRequest(dataObj, callback));
    }

    #endregion

    #region Project

    /// <summary>
    /// The four installed-project lookups differ only in request type. The args object has to carry
    /// whichever id or filter each handler expects.
    /// </summary>
    public async void getInstalledProjects(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetInstalledProjectsRequest(args, callback));
    }

    public async void getInstalledProjectById(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetInstalledProjectByIdRequest(args, callback));
    }

    public async void getInstalledProjectByProjectId(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetInstalledProjectByProjectIdRequest(args, callback));
    }

    public async void getInstalledProjectsByGroupId(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetInstalledProjectsByGroupIdRequest(args, callback));
    }

    /// <summary>
    /// x and y are forwarded as plain ints with no validation. The request class name drops the
    /// FromPoint part of the method name.
    /// </summary>
    public async void getForegroundWindowFromPoint(int x, int y, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetForegroundWindowRequest(x, y, callback));
    }

    /// <summary>
    /// This answers once through the callback. Later changes in connectivity are pushed separately
    /// through onNetworkStatusChanged.
    /// </summary>
    public async void isInternetAvailable(Action<object> callback) {
      await _safeMediator.SafeSend(
        new IsInternetAvailableRequest(callback));
    }

    /// <summary>
    /// installSource arrives already typed as an enum, unlike the int-cast parameters elsewhere.
    /// </summary>
    public async void installMod(string gameInstanceGuid, int addonId, int fileId, InstallSource installSource, Action<object> callback) {
      await _safeMediator.SafeSend(
        new InstallModRequest(gameInstanceGuid, addonId, fileId, installSource, callback));
    }

    public async void installProjects(object args, Action<object> callback) {
      await _safeMediator.SafeSend(
        new InstallProjectsRequest(args, callback));
    }

    public async void checkGamePrerequisites(string gameInstanceGuid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new CheckGamePrerequisitesRequest(gameInstanceGuid, callback));
    }

    public async void getAllProjectOperations(Action<object> callback) {
      await _safeMediator.SafeSend(new GetAllProjectOperationsRequest(callback));
    }

    public async void cancelOperation(string operationId, Action<object> callback) {
      await _safeMediator.SafeSend(new CancelOperationRequest(operationId, callback));
    }

    /// <summary>
    /// All the ids go out in one request. A null or empty array is forwarded unchanged, and the
    /// request class name is singular.
    /// </summary>
    public async void deleteProjectOperations(string[] operationIds, Action<object> callback) {
      await _safeMediator.SafeSend(new DeleteProjectOperationRequest(operationIds, callback));
    }

    public async void upsertProjectOperation(object operation, Action<object> callback) {
      await _safeMediator.SafeSend(new UpsertProjectOperationRequest(operation, callback));
    }

    public async void updateMod(string gameInstanceGuid, int addonId, int fileId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UpdateModRequest(gameInstanceGuid, addonId, fileId, callback));
    }

    public async void updateAllAddons(string gameInstanceGuid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UpdateAllAddonsRequest(gameInstanceGuid, callback));
    }

    /// <summary>
    /// The UI-facing name says addons while the request is UninstallProjectsRequest. The id array
    /// is forwarded without de-duplication.
    /// </summary>
    public async void uninstallAddons(string gameInstanceGuid, string[] installedModsIds, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UninstallProjectsRequest(gameInstanceGuid, installedModsIds, callback));
    }

    public async void deleteAddonSavedVariables(string gameInstanceGuid, int addonId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new DeleteAddonSavedVariablesRequest(gameInstanceGuid, addonId, callback));
    }

    public async void updateInstalledAddonProperties(string gameInstanceGuid, string installedModId, object properties, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UpdateInstalledAddonPropertiesRequest(gameInstanceGuid, installedModId, properties, callback));
    }

    #endregion

    #region Mod Sync
    /// <summary>
    /// Most sync* calls take a guid string first. syncGetGroups takes a game id instead, and
    /// syncGetComputerName takes no input apart from the callback.
    /// </summary>
    public async void updateClientSessionInfo(object clientInfoObj, Action<object> callback) {
      await _safeMediator.SafeSend(
        new UpdateClientSessionInfoRequest(clientInfoObj, callback));
    }

    public async void syncUpdatePreferences(string guid, object options, Action<object> callback) {
      await _safeMediator.SafeSend(
        new SyncUpdatePreferencesRequest(guid, options, callback));
    }

    public async void syncGetGroups(int gameId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new SyncGetGroupsRequest(gameId, callback));
    }

    public async void syncCreateGroup(string guid, string name, Action<object> callback) {
      await _safeMediator.SafeSend(
        new SyncCreateGroupRequest(guid, name, callback));
    }

    /// <summary>
    /// applySnapshot lets joining and applying happen in one request, while syncApplySnapshot sends
    /// the apply on its own.
    /// </summary>
    public async void syncJoinGroup(string guid, int groupId, bool applySnapshot, Action<object> callback) {
      await _safeMediator.SafeSend(
        new SyncJoinGroupRequest(guid, groupId, applySnapshot, callback));
    }

    public async void syncLeaveGroup(string guid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new SyncLeaveGroupRequest(guid, callback));
    }

    public async void syncRemoveComputer(string guid, string computerGuid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new SyncRemoveComputerRequest(guid, computerGuid, callback));
    }

    public async void syncSaveBackup(string guid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new SyncSaveBackupRequest(guid, callback));
    }

    public async void syncApplySnapshot(string guid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new SyncApplySnapshotRequest(guid, callback));
    }

    public async void syncGetComputerName(Action<object> callback) {
      await _safeMediator.SafeSend(
        new SyncGetComputerNameRequest(callback));
    }
    #endregion

    #region Registry

    public async void registerAppScheme(string appId, string schemeName, Action<object> callback) {
      await _safeMediator.SafeSend(
        new RegisterAppSchemeRequest(appId, schemeName, callback));
    }

    #endregion

    #region Minecraft

    public async void minecraftGetInstallState(Action<object> callback) {
      await _safeMediator.SafeSend(new MinecraftGetInstallStateRequest(callback));
    }

    public async void minecraftIsValidLocation(string targetFolder, Action<object> callback) {
      await _safeMediator.SafeSend(new MinecraftIsValidLocationRequest(targetFolder, callback));
    }

    public async void minecraftGetDefaultLocation(Action<object> callback) {
      await _safeMediator.SafeSend(new MinecraftGetDefaultLocationRequest(callback));
    }

    public async void minecraftGetLauncherTypes(Action<object> callback) {
      await _safeMediator.SafeSend(new MinecraftGetLauncherTypesRequest(callback));
    }

    public async void minecraftChangeLocation(string targetFolder, Action<object> callback) {
      await _safeMediator.SafeSend(new MinecraftChangeLocationRequest(targetFolder, callback));
    }

    public async void minecraftGetInstances(Action<object> callback) {
      await _safeMediator.SafeSend(new MinecraftGetInstancesRequest(callback));
    }

    /// <summary>
    /// Sits in the Minecraft region but takes a gameId like getModpacks. Both ints are forwarded
    /// without checks.
    /// </summary>
    public async void getModpacksByProjectId(int gameId, int projectId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new GetModpacksByProjectIdRequest(gameId, projectId, callback));
    }

    /// <summary>
    /// Here modpackId is an int, while getModpack and the modpack events use string ids. The two
    /// kinds of id are not interchangeable at call sites.
    /// </summary>
    public async void minecraftGetInstancesByModpackId(int modpackId, Action<object> callback) {
      await _safeMediator.SafeSend(new MinecraftGetInstancesByModpackIDRequest(modpackId, callback));
    }

    public async void minecraftGetInstanceByGuid(string guid, Action<object> callback) {
      await _safeMediator.SafeSend(new MinecraftGetInstanceByGuidRequest(guid, callback));
    }

    public async void minecraftCancelCurrentTask(string guid, Action<object> callback) {
      await _safeMediator.SafeSend(new MinecraftCancelCurrentTaskRequest(guid, callback));
    }

    public async void cloneModpack(object dataObj, Action<object> callback) {
      await _safeMediator.SafeSend(
        new CloneModpackRequest(dataObj, callback));
    }

    public async void minecraftLauncherProcesses(bool terminate, Action<object> callback) {
      await _safeMediator.SafeSend(new MinecraftLauncherProcessesRequest(terminate, callback));
    }

    /// <summary>
    /// The operation id is supplied by the caller rather than generated here. The launcher events
    /// raised later carry only the reason or args object, not this id.
    /// </summary>
    public async void minecraftInstallLauncher(string operationId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftInstallLauncherRequest(operationId, callback));
    }

    public async void minecraftRefreshInstances(Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftRefreshInstancesRequest(callback));
    }

    public async void minecraftTaskRepairInstance(string guid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftTaskRepairInstanceRequest(guid, callback));
    }

    public async void minecraftUpdateInstanceModloaderVersion(string guid, string version, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftUpdateInstanceModloaderVersionRequest(guid, version, callback));
    }

    public async void minecraftInstallModloader(string instanceId, Action<object> callback) {
      await _safeMediator.SafeSend(
        new InstallModloaderRequest(instanceId, callback));
    }

    #endregion

    #region Minecraft Custom Skins
    /// <summary>
    /// addedAt is a long passed through untouched, and its unit is not set here. This method takes
    /// id before uuid, while delete and rename take uuid before id, so positional calls must follow
    /// each signature.
    /// </summary>
    public async void minecraftSaveCustomSkin(string id, string uuid, string data, string name, string url, long addedAt, string variant, Action<object> callback) {
      await _safeMediator.SafeSend(
        new API.Requests.Minecraft.CustomSkin.MinecraftSaveCustomSkinRequest(id, uuid, data, name, url, addedAt, variant, callback));
    }

    public async void minecraftGetCustomSkins(string uuid, Action<object> callback) {
      await _safeMediator.SafeSend(
        new API.Requests.Minecraft.CustomSkin.MinecraftGetCustomSkinsRequest(uuid, callback));
    }

    /// <summary>
    /// Note the uuid, id order, the reverse of minecraftSaveCustomSkin. Two same-typed strings
    /// swapped at a call site would not be caught by the compiler.
    /// </summary>
    public async void minecraftDeleteCustomSkin(string uuid, string id, Action<object> callback) {
      await _safeMediator.SafeSend(
        new API.Requests.Minecraft.CustomSkin.MinecraftDeleteCustomSkinRequest(uuid, id, callback));
    }

    public async void minecraftRenameCustomSkin(string uuid, string id, string name, Action<object> callback) {
      await _safeMediator.SafeSend(
        new API.Requests.Minecraft.CustomSkin.MinecraftRenameCustomSkinRequest(uuid, id, name, callback));
    }
    #endregion

    #region Minecraft Servers

    public async void getMinecraftServers(Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftGetServersRequest(callback));
    }

    /// <summary>
    /// Servers are added as untyped objects but deleted by string id. The handlers decide how an
    /// added server gets the id used later for deletion.
    /// </summary>
    public async void addMinecraftServers(object[] servers, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftAddServersRequest(servers, callback));
    }
    public async void deleteMinecraftServers(string[] ids, Action<object> callback) {
      await _safeMediator.SafeSend(
        new MinecraftDeleteServersRequest(ids, callback));
    }

    #endregion

    #region Operation Events

    #endregion

    #region Dispose

    /// <summary>
    /// Clearing the events drops every UI subscriber so that later backend notifications invoke
    /// nothing. onInitialized, onInstalledProjectChanged, onModpackScreenshotsChanged,
    /// onProcessOutputReceived and onProcessExited are not in this list and keep their subscribers.
    /// </summary>
    public void Dispose() {
      // Inside the declaring class, assigning null to a field-like event replaces its backing
      // delegate, so this removes every subscriber at once. Later ?.Invoke calls then do nothing.
      onAnalyzingGameInstance = null;
      onProjectOperationProgress = null;
      onOperationProgress = null;
      onGameInstanceDetected = null;
      onGameInstanceAddonDetected = null;
      onProjectOperationCompleted = null;
      onProjectOperationChanged = null;
      onProjectOperationsDeleted = null;
      onModpackDetected = null;
      onModpackChanged = null;
      onModpackLaunched = null;
      onModpackInstalled = null;
      onModpackInstallationFailed = null;
      onModpackDeleted = null;
      onGameInstanceScanStarted = null;
      onGameInstanceScanCompleted = null;
      onGamesScanStarted = null;
      onGamesScanProgress = null;
      onGamesScanCompleted = null;
      onProjectInstanceChanged = null;
      onProjectUninstalled = null;
      onGameInstanceChanged = null;
      onSyncManagerIsBusyChanged = null;
      onNetworkStatusChanged = null;
      onMinecraftInstanceTaskProgressChanged = null;
      onMinecraftInstanceTaskCompleted = null;
      onMinecraftLauncherInstallCompleted = null;
      onMinecraftLauncherInstallProgress = null;

      // Disposed last, after the events are cleared, so a notification fired while the
      // bootstrapper shuts down finds no handlers.
      _pluginBootstrapper.Dispose();
    }

    #endregion

    #region Dratavo Delegates

    public void OnAnalyzingGameInstance(IGameInstance gameInstance) {
      // Both the instance and the event may be null; a null instance still raises the event with a
      // null payload.
      onAnalyzingGameInstance?.Invoke((gameInstance?.ToGameInstanceModel()));
    }

    public void OnGameInstanceDetected(IGameInstance gameInstance) {
      // Minecraft instances are reported to the UI as modpacks, keyed by the instance Guid, and
      // never as a game instance detection.
      if (gameInstance is Games.Minecraft.MinecraftGameInstance) {

        // The type test is false for null, so gameInstance cannot be null here. Guid is sent as
        // its default string form, which becomes the modpackId in the payload.
        RaiseModpackDetected(gameInstance.Guid.ToString());

        return;
      }

      // Any non-Minecraft instance, and also a null one, reaches this line. A null instance raises
      // the event with a null payload.
      onGameInstanceDetected?.Invoke((gameInstance?.ToGameInstanceModel()));
    }

    public void OnGameInstanceScanComplete(IGameInstance gameInstance, Domain.Games.Instance.GameInstanceScanStatus scanStatus, bool showNotification) {
      // The payload reduces the scan status to a bool: a finished full or refresh scan reports
      // Completed, None reports false.
      onGameInstanceScanCompleted?.Invoke(new {
        gameInstance = gameInstance?.ToGameInstanceModel(),
        Completed = scanStatus != Domain.Games.Instance.GameInstanceScanStatus.None,
        showNotification
      });
    }

    /// <summary>
    /// A null instance still raises the event with a null payload. Unlike detection, Minecraft
    /// instances are not redirected here.
    /// </summary>
    public void OnGameInstanceScanStarted(IGameInstance gameInstance) {
      onGameInstanceScanStarted?.Invoke((gameInstance?.ToGameInstanceModel()));
    }

    #region Addons
    public void OnGameInstanceAddonDetected(AddonInstance addon) {
      // The mapper may return null; the event is still raised in that case, with addon set to null
      // and only the game instance filled in.
      var detected = _installedModsAppService.ToInstalledModModel(addon);
      // The warning is the only trace of a failed mapping. The event below still fires, so the UI
      // must tolerate addon being null.
      if (detected == null) {
        Logger.Warn($"onGameInstanceAddonDetected event will contain partial data. Addon instance is null");
      }
      // Lowercase "gameinstance" is part of the payload contract and differs from the
      // "gameInstance" used by the scan events.
      onGameInstanceAddonDetected?.Invoke(new {
        gameinstance = addon?.GameInstance?.ToGameInstanceModel(),
        addon = detected
      });
    }

    public void OnGameInstanceAddonUninstalled(AddonInstance addon) {
      var detected = _installedModsAppService.ToInstalledModModel(addon);
      // Unlike detection, an uninstall that cannot be mapped raises no event at all.
      if (detected is null) {
        return;
      }

      // When the addon has no game instance, the collection id becomes null rather than throwing.
      var uninstalledEvent = new ProjectUninstalledClientEvent(new ProjectCollectionModel(addon.GameInstance?.Guid.ToString(), ProjectCollectionType.GameInstance), detected);
      // Raised with a class instance rather than an anonymous object. The same event type is used
      // by RaiseProjectUninstalled.
      onProjectUninstalled?.Invoke(uninstalledEvent);
    }

    public void OnGameInstanceChanged(IGameInstance gameInstance, GameInstancesChangedReason[] reasons, string[] details) {
      // Called through the extension class explicitly instead of with extension syntax; with a
      // null instance the mapper decides the result.
      onGameInstanceChanged?.Invoke(new {
        gameInstance = Mappers.Extensions.GameInstanceExtensions.ToGameInstanceModel(gameInstance),
        reasons,
        details
      });
    }
    #endregion
    #region SyncManagerDelegates

    /// <summary>
    /// Forwards the sync manager's busy flag. Each call raises an event, even if the value is the
    /// same as last time.
    /// </summary>
    public void IsBusyChanged(bool busy) {
      onSyncManagerIsBusyChanged?.Invoke(new {
        busy
      });
    }

    #endregion

    #region Minecraft Delegates

    /// <summary>
    /// Explicit interface implementations: these are reachable only through IMinecraftDelegate, not
    /// as public members of the adapter.
    /// </summary>
    void AppService.IMinecraftDelegate.OnMinecraftInstanceTaskProgressChanged(InstallTaskProgressReason reason, string guid, MinecraftInstanceModel instance, InstallTokenModel details, InstallProjectRequest request) {
      // Every argument goes into the payload as received, including the MinecraftInstanceModel and
      // the request object, with no mapping step. This differs from the addon events, which map
      // through the installed-mods service first.
      onMinecraftInstanceTaskProgressChanged?.Invoke(
        new {
          guid,
          instance,
          reason,
          details,
          request
        });
    }

    /// <summary>
    /// The completion reason and the separate errorReason both go into the payload unmapped,
    /// alongside the message and name strings.
    /// </summary>
    void AppService.IMinecraftDelegate.OnMinecraftInstanceTaskCompleted(OperationCompletionReason reason, string message, string guid, MinecraftInstanceModel instance, OperationErrorReason errorReason, string name) {
      onMinecraftInstanceTaskCompleted?.Invoke(
        new {
          guid,
          instance,
          reason,
          message,
          errorReason,
          name
        });
    }

    /// <summary>
    /// The event-args object itself is the payload, not wrapped in an anonymous type. The UI
    /// therefore reads the properties of MinecraftLauncherInstallCompletedEventArgs directly.
    /// </summary>
    void AppService.IMinecraftDelegate.OnMinecraftLauncherInstallComplete(MinecraftLauncherInstallCompletedEventArgs reason) {
      onMinecraftLauncherInstallCompleted?.Invoke(reason);
    }

    /// <summary>
    /// The progress reason is the whole payload. No guid or operation id travels with it, so the UI
    /// cannot tell concurrent launcher installs apart from this event alone.
    /// </summary>
    void AppService.IMinecraftDelegate.OnMinecraftLauncherInstallProgress(InstallTaskProgressReason reason) {
      onMinecraftLauncherInstallProgress?.Invoke(reason);
    }

    #endregion

    #region Notifications

    /// <summary>
    /// The payload is always null, so subscribers must treat the event as a bare signal and not
    /// dereference its argument.
    /// </summary>
    public void RaiseInitialized() {
      onInitialized?.Invoke(null);
    }

    public void RaiseNetworkStatusChanged(bool isInternetAvailable) {
      onNetworkStatusChanged?.Invoke(isInternetAvailable);
    }

    public void RaiseGamesScanStarted(bool isComprehensive) {
      onGamesScanStarted?.Invoke(new {
        isComprehensive
      });
    }

    public void RaiseGamesScanProgress(string currentVolumeLabel, int currentVolumeIndex, int totalVolumeCount, int progress, string rootFolder, string currentFolder) {
      // The progress object is nested under a "progressEvent" property rather than sent as the
      // payload itself, so the UI reads payload.progressEvent.
      var progressEvent = new GamesScanProgressChangedClientEvent(currentVolumeLabel, currentVolumeIndex, totalVolumeCount, progress, rootFolder, currentFolder);

      // No range checks happen here. For example, a call with currentVolumeIndex 2,
      // totalVolumeCount 5 and progress 40 is forwarded as exactly those numbers, and how to
      // interpret them is left to the UI.
      onGamesScanProgress?.Invoke(new {
        progressEvent
      });
    }

    public void RaiseGamesScanCompleted(bool isComprehensive, bool canceled) {
      onGamesScanCompleted?.Invoke(new {
        isComprehensive,
        canceled
      });
    }

    public void RaiseProjectInstanceChanged(object instance) {
      // Accepts object only to fit its caller's signature; anything other than an AddonInstance is
      // a programming error and throws instead of raising a malformed event.
      if (!(instance is AddonInstance addon)) {
        throw new InvalidOperationException("ModInstanceChangedEvent invalid Mod object. Object must be of type AddonInstance");
      }
      var mod = _installedModsAppService.ToInstalledModModel(addon);
      // An addon that cannot be mapped is skipped silently.
      if (mod == null) {
        return;
      }

      // The collection is always typed GameInstance here, keyed by the mapped mod's
      // GameInstanceGuid.
      var collection = new ProjectCollectionModel(mod.GameInstanceGuid, ProjectCollectionType.GameInstance);

      // mod.GameInstanceGuid is used as the collection id here, even though this overload never
      // checks that the addon had a game instance.
      onProjectInstanceChanged?.Invoke(new {
        instance = mod,
        collection
      });
    }

    public void RaiseProjectInstanceChanged(string projectCollectionId, InstanceType projectCollectionType, ProjectInstance instance) {
      // Overload for non-addon project instances: the collection id and type come from the caller
      // instead of from the mod.
      var mod = _installedModsAppService.ToInstalledModModel(instance);
      if (mod == null) {
        return;
      }

      // The collection type passed by the caller is used as given. This lets the same event
      // describe project instances that belong to something other than a game instance.
      var collection = new ProjectCollectionModel(projectCollectionId, projectCollectionType);

      onProjectInstanceChanged?.Invoke(new {
        instance = mod,
        collection
      });
    }

    /// <summary>
    /// Same mapping and null-skip rule as the second RaiseProjectInstanceChanged overload. The
    /// result is wrapped in a ProjectUninstalledClientEvent instead of an anonymous object.
    /// </summary>
    public void RaiseProjectUninstalled(string projectCollectionId, InstanceType projectCollectionType, ProjectInstance instance) {
      var mod = _installedModsAppService.ToInstalledModModel(instance);
      if (mod == null) {
        return;
      }

      var collection = new ProjectCollectionModel(projectCollectionId, projectCollectionType);

      var uninstalledEvent = new ProjectUninstalledClientEvent(collection, mod);

      onProjectUninstalled?.Invoke(uninstalledEvent);
    }

    public void RaiseModpackInstalled(int gameId, string operationId, string modpackId, int? projectId, int? fileId, string name, string thumbnailUrl) {
      // The modpack id is wrapped as a Modpack collection and sent under "instance", not
      // "modpackId".
      var collection = new ProjectCollectionModel(modpackId, ProjectCollectionType.Modpack);

      // projectId and fileId are nullable ints and stay null in the payload when the caller has
      // none.
      onModpackInstalled?.Invoke(new {
        gameId,
        operationId,
        instance = collection,
        projectId,
        fileId,
        name,
        thumbnailUrl
      });
    }

    /// <summary>
    /// errorReason is a string here, whereas Minecraft task completion sends an
    /// OperationErrorReason enum. The UI has to handle both forms.
    /// </summary>
    public void RaiseModpackInstallationFailed(string errorMessage, int? projectId, string errorReason, string instanceId) {
      onModpackInstallationFailed?.Invoke(new {
        errorMessage,
        projectId,
        errorReason,
        instanceId
      });
    }

    public void RaiseModpackDetected(string modpackId) {
      onModpackDetected?.Invoke(new {
        modpackId
      });
    }

    /// <summary>
    /// Detected, changed and launched share the same { modpackId } shape. The UI tells them apart
    /// only by which event fired.
    /// </summary>
    public void RaiseModpackChanged(string modpackId) {
      onModpackChanged?.Invoke(new {
        modpackId
      });
    }

    /// <summary>
    /// Uses the key id rather than modpackId, and is not set to null in Dispose.
    /// </summary>
    public void RaiseInstalledProjectChanged(string id) {
      onInstalledProjectChanged?.Invoke(new {
        id
      });
    }

    public void RaiseModpackLaunched(string modpackId) {
      onModpackLaunched?.Invoke(new {
        modpackId
      });
    }

    /// <summary>
    /// projectId is a non-nullable int here, whereas RaiseModpackInstalled takes int?. A deletion
    /// therefore always reports a number, even when the caller has no project to give.
    /// </summary>
    public void RaiseModpackDeleted(string modpackId, int projectId, string operationId, string reason, string errorMessage) {
      onModpackDeleted?.Invoke(new {
        modpackId,
        projectId,
        operationId,
        reason,
        errorMessage
      });
    }

    /// <summary>
    /// The payload key is instanceId even though the event is named after modpacks. A UI handler
    /// reading modpackId would get nothing.
    /// </summary>
    public void RaiseModpackScreenshotsChanged(string instanceId) {
      onModpackScreenshotsChanged?.Invoke(new {
        instanceId,
      });
    }

    public void RaiseProjectOperationProgressEvent(Domain.Events.Projects.Operation.ProjectOperationProgressEvent @event) {
      // Domain events are mapped to client event args before invoking, so the UI never receives
      // domain types; a mapping missing from the mapper configuration would fail here before the
      // event fires.
      onProjectOperationProgress?.Invoke(_modelMapper.Map<ProjectOperationProgressEventArgs>(@event));
    }

    /// <summary>
    /// Same mapping step as the project operation events, but into OperationProgressEventArgs for
    /// operations not tied to a project.
    /// </summary>
    public void RaiseOperationProgressEvent(Domain.Events.Operation.OperationProgressEvent @event) {
      onOperationProgress?.Invoke(_modelMapper.Map<OperationProgressEventArgs>(@event));
    }

    /// <summary>
    /// Completed, changed and deleted each map to their own event-args class. The mapping runs
    /// before the null check on the event is short-circuited, only when there is a subscriber,
    /// because the Map call sits inside the ?.Invoke argument.
    /// </summary>
    public void RaiseProjectOperationCompletedEvent(Domain.Events.Projects.Operation.ProjectOperationCompletedEvent @event) {
      onProjectOperationCompleted?.Invoke(_modelMapper.Map<ProjectOperationCompletedEventArgs>(@event));
    }

    public void RaiseProjectOperationChangedEvent(Domain.Events.Operation.ProjectOperationChangedEvent @event) {
      onProjectOperationChanged?.Invoke(_modelMapper.Map<ProjectOperationChangedEventArgs>(@event));
    }

    public void RaiseProjectOperationsDeletedEvent(Domain.Events.Operation.ProjectOperationsDeletedEvent @event) {
      onProjectOperationsDeleted?.Invoke(_modelMapper.Map<ProjectOperationsDeletedEventArgs>(@event));
    }

    /// <summary>
    /// Each call raises one event for one chunk of output. isError is forwarded as given, so the UI
    /// separates error output using that flag.
    /// </summary>
    public void RaiseProcessOutputReceived(int id, string output, bool isError) {
      onProcessOutputReceived?.Invoke(new {
        id,
        output,
        isError
      });
    }

    /// <summary>
    /// exitCode may be null, and terminatedByApp is forwarded untouched. Both events here are keyed
    /// by the same id.
    /// </summary>
    public void RaiseProcessExited(int id, int? exitCode, bool terminatedByApp) {
      onProcessExited?.Invoke(new {
        id,
        exitCode,
        terminatedByApp
      });
    }

    /// <summary>
    /// The three values are forwarded together. Nothing here makes sure a failed export has a
    /// message or a successful one has a path.
    /// </summary>
    public void RaiseExportModpackCompleted(bool success, string errorMessage, string exportedFilePath) {
      onExportModpackCompleted?.Invoke(new {
        success,
        errorMessage,
        exportedFilePath
      });
    }

    /// <summary>
    /// Only the game id is sent. The UI must look up anything else about the prerequisites itself.
    /// </summary>
    public void RaiseGamePrerequisitesInstallCompleted(int gameId) {
      onGamePrerequisitesInstallCompleted?.Invoke(new {
        gameId
      });
    }

    #endregion

    #endregion

  }
}
