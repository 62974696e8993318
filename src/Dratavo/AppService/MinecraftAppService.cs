/*
 * Exposes Minecraft launcher, instance, modpack and launch operations to the app layer by
 * coordinating the launcher service, the game instance repository, the install task factory and
 * the Minecraft install task manager. Some requests run at once through RunImmediatelyAsync, while
 * others are queued on the install task manager and return as soon as they are enqueued. The
 * constructor subscribes to the static MinecraftPubSub events and forwards them to the delegate;
 * Dispose removes those handlers again. InitializeAsync has to run before queued work can be
 * processed, because it sets the task manager's thread limit and starts it. A renderer-driven
 * launch follows this path: GetLaunchLayout, then ValidateLaunchVersionAsync, which maps the
 * install token to the operation id, then ReportLaunchStep and ReportLaunchProgress, which look up
 * that token, and finally CompleteLaunch, which publishes the outcome on MinecraftPubSub.
 */
namespace Dratavo.AppService
{
    #region Usings
    using Autofac;
    using global::FenlaLia.Contract.Minecraft;
    using global::FenlaLia.Contract.Modpack;
    using Dratavo.Common.Extensions;
    using Dratavo.Common.Sentry;
    using global::FenlaLia.Contract.Project.Operation;
    using Dratavo.FenlaLia.Localization;
    using Dratavo.Domain;
    using Dratavo.Domain.Minecraft.Launcher;
    using Dratavo.Domain.Modpacks;
    using Dratavo.Domain.Operation;
    using Dratavo.Domain.Projects.Operation;
    using Dratavo.Domain.Settings.Minecraft;
    using Dratavo.Games.Minecraft;
    using Dratavo.Games.Minecraft.DesktopService;
    using Dratavo.Games.Minecraft.DesktopService.Models;
    using Dratavo.Games.Minecraft.InstallTasks;
    using Dratavo.Games.Minecraft.ModLoader;
    using Dratavo.Games.Minecraft.Models;
    using Dratavo.Games.Minecraft.PeriodicTasks;
    using Dratavo.Logging;
    using Dratavo.Model.Mapping;
    using Dratavo.Radium;
    using Dratavo.Domain.Minecraft.ModLoader;
    using Dratavo.Radium.Games.Instance;
    using Dratavo.Radium.InstallManagement;
    using Dratavo.Radium.Utilities;
    using Dratavo.Radium.Minecraft;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;
    using McLaunch = Dratavo.Games.Minecraft.InstallTasks.McLaunch;
    using OperationCompletionReason = Dratavo.Domain.Projects.Operation.OperationCompletionReason;
    using OperationErrorReason = Dratavo.Domain.Projects.Operation.OperationErrorReason;
    #endregion
    
    /// <summary>
    /// Holds no state besides its injected dependencies, the delegate and the weak
    /// token-to-operation table. Every instance lookup goes through the shared game instance
    /// repository.
    /// </summary>
    internal class MinecraftAppService : IDisposable, Minecraft.IMinecraftAppService
    {
        #region Private Members

        private readonly ILogger _logger;

        /// <summary>
        /// Receives every pub/sub event this class forwards. It is the only dependency that is not
        /// readonly.
        /// </summary>
        private IMinecraftDelegate _delegate;
        /// <summary>
        /// The timer host on which InitPeriodicTasks registers the instance periodic task before it
        /// starts the timer.
        /// </summary>
        private readonly PeriodicTasks periodicTasks;
        private readonly Minecraft.IMinecraftInstanceMapper _minecraftInstanceMapper;
        private readonly Domain.Minecraft.Profile.ICustomProfileNameValidator _customProfileNameValidator;
        private readonly IGameInstanceService _gameInstanceService;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly Domain.Minecraft.ModLoader.IModLoaderRepository _modLoaderRepository;
        private readonly IMinecraftVersionRepository _minecraftVersionRepository;
        private readonly Dratavo.Server.Communication.IAddonServiceClient _addonServiceClient;
        private readonly Games.Minecraft.PeriodicTasks.IMinecraftPeriodicTasks _minecraftPeriodicTasks;
        private readonly IMinecraftPathResolver _minecraftDefaultPathResolver;
        private readonly Domain.Minecraft.Launcher.IMinecraftLauncherService _minecraftLauncherService;
        private readonly Games.Minecraft.InstallTasks.IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;
        private readonly IModelMapper _modelMapper;
        private readonly Minecraft.IMinecraftSettingsService _minecraftSettingsService;
        private readonly IMinecraftInstanceService _minecraftInstanceService;
        private readonly IMinecraftContentWatcher _minecraftContentWatcher;
        /// <summary>
        /// This is the provider's Minecraft queue. Clone, create, update, delete, duplicate,
        /// import, repair and crash log upload are enqueued on it and run later, so their failures
        /// never reach the caller of those methods.
        /// </summary>
        private readonly InstallTaskManager _gameInstanceInstallTaskManager;
        private readonly Dratavo.Server.Communication.Networking.INetworkManager _networkManager;
        private readonly IOperationRepository _operationRepository;
        private readonly ISentryService _sentryService;
        private readonly Domain.Projects.IProjectRepository _projectRepository;
        private readonly Games.Minecraft.Modpack.IMinecraftModpackInstallService _minecraftModpackInstallService;
        private readonly Domain.Modpacks.Export.IModpacksExportService _modpacksExportService;
        private readonly Radium.Modpacks.IChangeProjectActiveStateTaskFactory _changeProjectActiveStateTaskFactory;

        /// <summary>
        /// Operation ids for in-flight launch validations, keyed by their install token so the
        /// progress callbacks can resolve the token for an instance.
        /// </summary>
        private readonly ConditionalWeakTable<InstallToken, string> _launchTokenOperations = new ConditionalWeakTable<InstallToken, string>();

        #endregion

        /// <summary>
        /// Stores every dependency and subscribes to the static MinecraftPubSub events. From that
        /// moment this object is referenced by the static events until Dispose runs.
        /// </summary>
        public MinecraftAppService(
            ILogger logger,
            IMinecraftDelegate @delegate,
            PeriodicTasks periodicTasks,
            Minecraft.IMinecraftInstanceMapper minecraftInstanceMapper,
            Domain.Minecraft.Profile.ICustomProfileNameValidator customProfileNameValidator,
            IGameInstanceService gameInstanceService,
            IGameInstanceRepository gameInstanceRepository,
            Domain.Minecraft.ModLoader.IModLoaderRepository modLoaderRepository,
            IMinecraftVersionRepository minecraftVersionRepository,
            Dratavo.Server.Communication.IAddonServiceClient addonServiceClient,
            Games.Minecraft.PeriodicTasks.IMinecraftPeriodicTasks minecraftPeriodicTasks,
            IMinecraftPathResolver minecraftDefaultPathResolver,
            IInstallTaskManagerProvider installTaskManagerProvider,
            Domain.Minecraft.Launcher.IMinecraftLauncherService minecraftLauncherService,
            Games.Minecraft.InstallTasks.IMinecraftInstallTaskFactory minecraftInstallTaskFactory,
            IModelMapper modelMapper,
            Minecraft.IMinecraftSettingsService minecraftSettingsService,
            IMinecraftInstanceService minecraftInstanceService,
            IMinecraftContentWatcher minecraftContentWatcher,
            Dratavo.Server.Communication.Networking.INetworkManager networkManager,
            IOperationRepository operationRepository,
            ISentryService sentryService,
            Domain.Projects.IProjectRepository projectRepository,
            Games.Minecraft.Modpack.IMinecraftModpackInstallService minecraftModpackInstallService,
            Domain.Modpacks.Export.IModpacksExportService modpacksExportService,
            Radium.Modpacks.IChangeProjectActiveStateTaskFactory changeProjectActiveStateTaskFactory)
        {
            _projectRepository = projectRepository;
            _minecraftModpackInstallService = minecraftModpackInstallService;
            _modpacksExportService = modpacksExportService;
            _changeProjectActiveStateTaskFactory = changeProjectActiveStateTaskFactory;
            _logger = logger;
            _delegate = @delegate;
            this.periodicTasks = periodicTasks;
            _minecraftInstanceMapper = minecraftInstanceMapper;
            _customProfileNameValidator = customProfileNameValidator;
            _gameInstanceService = gameInstanceService;
            _gameInstanceRepository = gameInstanceRepository;
            _modLoaderRepository = modLoaderRepository;
            _minecraftVersionRepository = minecraftVersionRepository;
            _addonServiceClient = addonServiceClient;
            _minecraftPeriodicTasks = minecraftPeriodicTasks;
            _minecraftDefaultPathResolver = minecraftDefaultPathResolver;
            _minecraftLauncherService = minecraftLauncherService;
            _minecraftInstallTaskFactory = minecraftInstallTaskFactory;
            _modelMapper = modelMapper;
            _minecraftSettingsService = minecraftSettingsService;
            _minecraftInstanceService = minecraftInstanceService;
            _minecraftContentWatcher = minecraftContentWatcher;
            _networkManager = networkManager;
            _operationRepository = operationRepository;
            _sentryService = sentryService;

            // The handlers use only _delegate, _modelMapper, _gameInstanceRepository and
            // _minecraftInstanceMapper, and all of them are assigned above. An event that arrives
            // right after subscription therefore finds them set, even though the task manager is
            // assigned after this call.
            RegisterPubSubEvents();

            _gameInstanceInstallTaskManager = installTaskManagerProvider.MinecraftInstallTaskManager;
        }

        /// <summary>
        /// Without this call the static MinecraftPubSub events keep this instance alive and keep
        /// sending events to its delegate.
        /// </summary>
        public void Dispose()
        {
            UnregisterPubSubEvents();
        }

        /// <summary>
        /// The method body awaits nothing itself. Instance validation and the repository loading
        /// are passed to TaskEx.TryRun and are not awaited here, while the launcher, the content
        /// watcher, the instance refresh and the periodic tasks are set up one after another on the
        /// calling thread.
        /// </summary>
        public async Task InitializeAsync()
        {
            // Sets the thread limit and starts the install task manager before any other step of
            // initialization.
            InitGameInstance();

            // initialize the Minecraft Launcher
            _minecraftLauncherService.Initialize();

            // reconcile the Instanced folder structure, when migrating between version, Instances moved into a subfolder for organization
            _minecraftInstanceService.ReconcileCurrentInstanceRoot();

            // validate instances
            TaskEx.TryRun(async () =>
            {
                // This runs inside its own TaskEx.TryRun call, apart from the data loading below.
                await _gameInstanceRepository.ValidateInitializationByTypeAsync(typeof(MinecraftGameInstance), true);
            });

            // perform some preliminary data loading
            TaskEx.TryRun(async () =>
            {
                // The two initializations run in sequence inside one lambda: mod loaders first,
                // then game versions.
                await _modLoaderRepository.InitializeAsync(true, true);
                await _minecraftVersionRepository.InitializeAsync(true, true);
            });

            // begin watching the instance folder
            _minecraftContentWatcher.Watch(ElectronSettingsManager.Instance.GetSetting<string>(s => s.MinecraftSettings.InstanceRoot));

            // refresh the Instances for addon setup
            _minecraftInstanceService.Refresh();

            // load the periodic tasks
            InitPeriodicTasks();
        }

        #region Launcher

        /// <summary>
        /// CheckInstall runs first so that IsValid reflects the launcher files as they are now.
        /// Both setting lambdas use ?., so a null MinecraftSettings gives null roots in the result.
        /// </summary>
        public MinecraftInstallState GetInstallState()
        {
            _minecraftLauncherService.CheckInstall();

            var result = new MinecraftInstallState
            {
                IsInstalled = _minecraftLauncherService.IsValid,
                MinecraftRoot = ElectronSettingsManager.Instance.GetSetting<string>(s => s.MinecraftSettings?.InstallRoot),
                InstanceRoot = ElectronSettingsManager.Instance.GetSetting<string>(s => s.MinecraftSettings?.InstanceRoot)
            };

            return result;
        }

        /// <summary>
        /// Passes the folder straight to the launcher service, which produces the validity result.
        /// </summary>
        public MinecraftLauncherFolderValidityResult IsValidLocation(string targetFolder)
        {
            return _minecraftLauncherService.IsValidLauncherFolder(targetFolder);
        }

        public string GetDefaultLocation()
        {
            return _minecraftDefaultPathResolver.GetDefaultMinecraftRoot();
        }

        public IEnumerable<LauncherType> GetLauncherTypes()
        {
            return _minecraftLauncherService.GetLauncherTypes();
        }

        /// <summary>
        /// The order is: save the new root, drop every Minecraft game instance from the instance
        /// service, install the launcher into the target folder, then rebuild the instance list
        /// with Refresh. Between the removal and the refresh, no Minecraft instances are
        /// registered.
        /// </summary>
        public async Task ChangeLocationAsync(string targetFolder)
        {
            // update our setting
            var minecraftSettings = new MinecraftSettings
            {
                MinecraftRoot = targetFolder
            };
            _minecraftSettingsService.CreateOrUpdate(minecraftSettings);

            _gameInstanceService.RemoveAllOfType<MinecraftGameInstance>();

            // Unlike InstallLauncherAsync, this call passes false and an explicit target folder.
            await _minecraftLauncherService.InstallLauncherAsync(false, targetFolder);

            _minecraftInstanceService.Refresh();
        }

        #endregion

        #region Modpacks

        /// <summary>
        /// Filters all Minecraft instances by ModpackProjectID and maps them. ToArray runs the
        /// query once, here, and returns an empty array when no instance matches.
        /// </summary>
        public MinecraftInstanceModel[] GetInstancesByModpackId(int modpackId)
        {
            var instances = _gameInstanceRepository
                .GetAllOfType<MinecraftGameInstance>()
                .Where(p => p.ModpackProjectID == modpackId);

            return _minecraftInstanceMapper.Map(instances).ToArray();
        }

        /// <summary>
        /// Cancels through the instance's current install token. The instance's task itself decides
        /// how it reacts to the cancel.
        /// </summary>
        public void CancelCurrentInstanceTask(string guid)
        {
            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(guid);

            // Cancelling with no running task is reported to the caller as NoRunningModpackTasks
            // rather than ignored.
            if (instance.InstallToken == null)
                throw new ReasonException(ModpackInstallCode.NoRunningModpackTasks.ToString(), "Modpack instance has no running tasks");

            instance.InstallToken.Cancel();
        }

        /// <summary>
        /// Despite its name, the method returns void once the clone task is queued. The name is
        /// validated only when a non-empty name different from the source's is given; for example,
        /// a source named "Pack" with args.Name "Pack" or "" skips validation and keeps going.
        /// </summary>
        public void CloneModpackAsync(CloneModpackRequestModel args)
        {
            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(args.SourceModpackId);
            if (!string.IsNullOrEmpty(args.Name) && instance.Name != args.Name)
            {
                if (!_customProfileNameValidator.IsValidate(args.Name))
                    throw new Minecraft.Profile.InvalidProfileNameException(args.Name);
            }

            // The clone task receives the source instance's install path and the request; the
            // clone itself runs later on the task manager.
            var task = _minecraftInstallTaskFactory.CreateCloneModpackTask(null, args, instance.InstallPath);
            _gameInstanceInstallTaskManager.Enqueue(task);
        }

        /// <summary>
        /// Only the project lookup is awaited. A null project throws, and otherwise the install
        /// task is queued with the given name, source and operation id, and this method returns
        /// before the install runs.
        /// </summary>
        public async Task CreateModpackAsync(int projectId, int fileId, string name, Domain.Games.InstallSource installSource, string operationId = null)
        {
            var project = await _projectRepository.GetProjectByIdAsync(projectId) ?? throw new Exception($"Project {projectId} not found");
            _gameInstanceInstallTaskManager.Enqueue(_minecraftInstallTaskFactory.CreateModpackInstallTask(project, fileId, name, false, installSource, null, operationId));
        }

        #endregion

        #region Minecraft (Launcher)

        /// <summary>
        /// Checks to determine if any Minecraft launcher processes are running, or terminates them when requested.
        /// </summary>
        /// <param name="terminate">Whether to terminate the running launcher processes.</param>
        public Task<bool> CheckLauncherProcessesAsync(bool terminate)
        {
            // When termination is requested, the processes are killed and false is returned
            // without checking again whether any process is still running. Both branches run
            // synchronously and are wrapped in completed tasks.
            if (terminate)
            {
                _minecraftLauncherService.KillAllLauncherProcesses();
                return Task.FromResult(false);
            }

            return Task.FromResult(_minecraftLauncherService.AreLauncherProcessesRunning());
        }

        /// <summary>
        /// Passes true and a null folder, in contrast to ChangeLocationAsync, which passes false
        /// and the target folder.
        /// </summary>
        public Task InstallLauncherAsync(string operationId)
        {
            return _minecraftLauncherService.InstallLauncherAsync(true, null, operationId);
        }

        #endregion

        #region Minecraft (Instances)

        public void RefreshInstances()
        {
            _minecraftInstanceService.Refresh();
        }

        #endregion

        #region Minecraft (Launch)

        // Snapshot the data the renderer needs to launch an instance. afterValidation adds the
        // version.json facts and whether the launcher profile's jar location should be cleared.
        public McLaunchLayout GetLaunchLayout(string instanceId, bool afterValidation)
        {
            // An unknown id throws a ReasonException with General before any layout is built.
            var instance = GetLaunchInstance(instanceId);

            // JarmodsPath and LauncherProfilesPath below are built with Path.Combine, which throws
            // ArgumentNullException when InstallRoot or InstallPath is null.
            var installRoot = ElectronSettingsManager.Instance.GetSetting<string>(s => s.MinecraftSettings.InstallRoot);

            // The folder creation time is reported only when the profile version path is set and
            // the folder exists; otherwise it is null. The value is in Unix milliseconds, so a
            // folder created one second after the epoch gives 1000.
            var profileFolder = instance.ProfileVersionPath == null ? null : new DirectoryInfo(instance.ProfileVersionPath);

            var layout = new McLaunchLayout
            {
                IsOffline = _networkManager.IsOffline,
                LauncherFilesValid = _minecraftLauncherService.IsLauncherInstallationValid(),
                Name = instance.Name,
                InstallPath = instance.InstallPath,
                GameVersion = instance.GameVersion,
                ModloaderName = instance.BaseModLoader?.Name,
                ModloaderType = instance.BaseModLoader?.Type.ToString(),
                ProfileVersion = instance.ProfileVersion,
                ProfileVersionPath = instance.ProfileVersionPath,
                ProfileVersionFolderCreatedAt = profileFolder != null && profileFolder.Exists
                    ? (long?)new DateTimeOffset(profileFolder.CreationTimeUtc).ToUnixTimeMilliseconds()
                    : null,
                VersionJsonPath = instance.MinecraftVersionJson,
                VersionJarPath = instance.MinecraftVersionJar,
                VersionJarOriginalPath = instance.MinecraftVersionJarOriginal,
                JarmodsPath = Path.Combine(instance.InstallPath, "jarmods"),
                LauncherProfilesPath = Path.Combine(installRoot, "launcher_profiles.json")
            };

            // The version.json facts and the jar-clear flag are computed only after validation,
            // because validation may rewrite the version files.
            if (afterValidation)
            {
                ReadVersionJsonFacts(instance, layout);
                layout.ShouldClearJarLocation = ShouldClearJarLocation(instance);
            }

            return layout;
        }

        // Reads whether the version.json is readable and its asset index.
        private static void ReadVersionJsonFacts(MinecraftGameInstance instance, McLaunchLayout layout)
        {
            try
            {
                var versionJson = MinecraftVersionJson.Load(instance.MinecraftVersionJson);
                layout.VersionJsonReadable = versionJson != null;
                layout.VersionJsonAssets = versionJson?.Assets;
            }
            catch (Exception)
            {
                layout.VersionJsonReadable = false;
            }
        }

        // Whether the launcher profile's jar field should be cleared for this instance, or null when
        // that does not apply or the modloader has no installer.
        private static bool? ShouldClearJarLocation(MinecraftGameInstance instance)
        {
            if (instance.BaseModLoader == null || instance.GameVersionNumeric == null || instance.IsJarInstallVersion || instance.IsInheritsExceptionVersion)
                return null;

            return ModLoaderRepository.Instance.GetInstaller(null, instance.BaseModLoader, instance)?.ShouldClearJarLocation();
        }

        // Validates - and if needed repairs - the instance game version. Runs on a worker thread.
        public async Task ValidateLaunchVersionAsync(string instanceId, string operationId)
        {
            var task = new MinecraftVersionInstallTask(null, GetLaunchInstance(instanceId));
            task.Token.StatusTitle = L.Minecraft_InstallTask_Step_LaunchingGame;
            task.Token.SetStatus(L.Minecraft_InstallTask_Step_ValidatingMinecraftVersion, "Validating version...");
            task.Token.IsActive = true;
            _launchTokenOperations.Add(task.Token, operationId);
            _operationRepository.Add(operationId, task.OperationContext);

            try
            {
                // Task.Run moves validation onto the thread pool. The factory lambda always hands
                // back the task built above.
                await Task.Run(() => McLaunch.LaunchVersionValidation.RunAsync(() => task, _sentryService));
            }
            catch (OperationCanceledException e)
            {
                // A cancellation reaches the caller with the reason text "Cancelled".
                throw new ReasonException(e, "Cancelled", e.Message);
            }
            catch (InstallTaskFailedException e)
            {
                // A failed install reports its Result name, or an empty reason when Result is
                // null. Exceptions of any other type pass through untranslated.
                throw new ReasonException(e, e.Result?.ToString() ?? String.Empty, e.Message);
            }
            finally
            {
                _operationRepository.TryRemove(operationId, out _);
            }
        }

        // Injects the Forge hotfix for the build on a worker thread. No-op when the build needs no fix.
        public async Task ApplyForgeHotfixAsync(string build)
        {
            try
            {
                var hotfixJarPath = McLaunch.ForgeHotfix.GetJarPath(build);
                if (hotfixJarPath == null)
                    return;

                Logging.Logger.Info($"Injecting Forge Hotfix for version {build} ");
                await Task.Run(() => McLaunch.ForgeHotfix.InjectAsync(hotfixJarPath, build));
            }
            catch (Exception e)
            {
                throw new ReasonException(e, LaunchMinecraftTaskFailureReason.CannotModifyJar.ToString(), e.Message);
            }
        }

        // Patches the field at each path in the version.json at path in place.
        public void WriteVersionJsonFields(string path, IReadOnlyList<McVersionJsonField> fields)
        {
            try
            {
                MinecraftVersionJsonPatcher.WriteFields(path, fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)));
            }
            catch (Exception e)
            {
                throw new ReasonException(e, LaunchMinecraftTaskFailureReason.ProfileSerializationError.ToString(), e.Message);
            }
        }

        // Injects the archive at archivePath into the jar at jarPath.
        public void InjectJarArchive(string jarPath, string archivePath)
        {
            try
            {
                JarHelper.InjectArchive(jarPath, archivePath);
            }
            catch (Exception e)
            {
                throw new ReasonException(e, LaunchMinecraftTaskFailureReason.CannotModifyJar.ToString(), e.Message);
            }
        }

        /// <summary>
        /// A null or empty instanceId starts the launcher without play statistics. Any other id
        /// must resolve to an existing instance, or a ReasonException is thrown before the launcher
        /// starts.
        /// </summary>
        public void StartLauncher(LauncherType launcherType, IReadOnlyDictionary<string, string> environmentVariables, string instanceId)
        {
            var instance = string.IsNullOrEmpty(instanceId) ? null : GetLaunchInstance(instanceId);

            Action onLaunch = null;
            if (instance != null)
            {
                // The launcher service decides whether and when this callback runs. Each call
                // stamps the last-played time in UTC, raises the count by one (4 becomes 5) and
                // saves the instance to disk.
                onLaunch = () =>
                {
                    instance.ChangeLastPlayed(DateTime.UtcNow);
                    instance.ChangePlayedCount(instance.PlayedCount + 1);
                    instance.SaveToDisk();
                };
            }

            try
            {
                // Only InstallTaskFailedException is translated into a ReasonException; other
                // exceptions pass through unchanged.
                _minecraftLauncherService.StartLauncher(launcherType, environmentVariables, onLaunch);
            }
            catch (InstallTaskFailedException e)
            {
                throw new ReasonException(e, e.Result?.ToString() ?? String.Empty, e.Message);
            }
        }

        // Drives the Launch Minecraft task's progress bar for the in-flight launch of the instance.
        // The progress is reset when setting the new status, unless the token rolls up progress.
        public void ReportLaunchStep(string instanceId, string operationId, McLaunchStep step)
        {
            var token = GetLaunchToken(instanceId, operationId);
            if (token == null)
                return;

            // LaunchReady only deactivates the token. It must be handled before LaunchStepText,
            // which has no text for it and would throw ArgumentOutOfRangeException.
            if (step == McLaunchStep.LaunchReady)
            {
                // the launch is ready - the operation is no longer active.
                token.IsActive = false;
                return;
            }

            var status = LaunchStepText(step);
            // The same localized text is passed as both arguments of SetStatus.
            token.SetStatus(status, status);
            if (!token.RollupProgress)
                token.Progress = 0;
        }

        // Raises the in-flight launch task's progress to the reported value.
        public void ReportLaunchProgress(string instanceId, string operationId, int progress)
        {
            var token = GetLaunchToken(instanceId, operationId);
            if (token != null)
                token.Progress = progress;
        }

        // Resolves the install token of an in-flight launch validation by instance and operation id, or
        // null once the operation has finished (which silently turns the renderer's progress reports
        // into no-ops).
        private InstallToken GetLaunchToken(string instanceId, string operationId)
        {
            var token = GetLaunchInstance(instanceId).InstallToken;
            return token != null && _launchTokenOperations.TryGetValue(token, out var tokenOperationId) && tokenOperationId == operationId
                ? token
                : null;
        }

        public bool IsCmdAutorunSet()
        {
            return _minecraftLauncherService.IsCmdAutorunSet();
        }

        // Raises the completion of the launch task for the launch outcome reported by the renderer.
        public void CompleteLaunch(string instanceId, string operationId, McLaunchOutcome outcome, string errorReason, string message)
        {
            var instance = GetLaunchInstance(instanceId);
            var token = GetLaunchToken(instanceId, operationId);
            var instanceGuid = instance.Guid.ToString();

            switch (outcome)
            {
                // The token is not deactivated here; ReportLaunchStep with LaunchReady does that.
                case McLaunchOutcome.Launched:
                    // the game process is running - the operation completes.
                    MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this,
                        new MinecraftInstanceTaskCompletedEventArgs(OperationCompletionReason.Successful, null, instanceGuid, instance,
                            OperationErrorReason.NoError, nameof(LaunchMinecraftTask)));
                    break;

                // A null message is replaced by "Profile launch failed.", and the error text is
                // converted by LaunchErrorReason.
                case McLaunchOutcome.LaunchFailed:
                    if (token != null)
                        token.IsActive = false;
                    MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this,
                        new MinecraftInstanceTaskCompletedEventArgs(OperationCompletionReason.Error, message ?? "Profile launch failed.", instanceGuid,
                            instance, LaunchErrorReason(errorReason), nameof(LaunchMinecraftTask)));
                    break;

                // Any outcome other than Launched or LaunchFailed completes as
                // IntentionallyIgnored with no error.
                default:
                    if (token != null)
                        token.IsActive = false;
                    MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this,
                        new MinecraftInstanceTaskCompletedEventArgs(OperationCompletionReason.IntentionallyIgnored, null, instanceGuid, instance,
                            OperationErrorReason.NoError, nameof(LaunchMinecraftTask)));
                    break;
            }
        }

        // The LaunchMinecraftTaskFailureReason name of a launch failure, or the OperationErrorReason
        // name of a non-launch failure, as an OperationErrorReason.
        private static OperationErrorReason LaunchErrorReason(string errorReason)
        {
            // The launch reason enum is tried first, so a name it defines never reaches the
            // OperationErrorReason parse. Null, empty or unknown text fails both parses and gives
            // General. Enum.TryParse also accepts numeric text such as "7", which always
            // parses here and falls to the default branch.
            if (Enum.TryParse(errorReason, out Games.Minecraft.InstallTasks.LaunchMinecraftTaskFailureReason launchReason))
            {
                switch (launchReason)
                {
                    case Games.Minecraft.InstallTasks.LaunchMinecraftTaskFailureReason.JavaTooLargeFor32Bit:
                        return OperationErrorReason.JavaTooLargeFor32Bit;
                    case Games.Minecraft.InstallTasks.LaunchMinecraftTaskFailureReason.PlatformIncompatible:
                        return OperationErrorReason.IncompatibleOperatingSystem;
                    case Games.Minecraft.InstallTasks.LaunchMinecraftTaskFailureReason.CloudStorageEnvironment:
                        return OperationErrorReason.FilesPlacedInCloudStorageEnvironment;
                    // Any other launch reason name is collapsed to General, even if
                    // OperationErrorReason defines a member with the same name.
                    default:
                        return OperationErrorReason.General;
                }
            }

            // Enum.TryParse with no ignoreCase flag is case-sensitive, so "operationfailed" does
            // not match and gives General.
            return Enum.TryParse(errorReason, out OperationErrorReason reason) ? reason : OperationErrorReason.General;
        }

        /// <summary>
        /// Maps each of the four progress steps to its localized status text. Every other step,
        /// including LaunchReady, throws ArgumentOutOfRangeException.
        /// </summary>
        private static string LaunchStepText(McLaunchStep step)
        {
            switch (step)
            {
                case McLaunchStep.ModOverrides:
                    return L.Minecraft_InstallTask_Step_ApplyingPatches;
                case McLaunchStep.ModInjection:
                    return L.Minecraft_InstallTask_Step_ModInjection;
                case McLaunchStep.WritingProfile:
                    return L.Minecraft_InstallTask_Step_WritingLaunchProfile;
                case McLaunchStep.LaunchingGame:
                    return L.Minecraft_InstallTask_Step_LaunchingGame;
                default:
                    throw new ArgumentOutOfRangeException(nameof(step), step, null);
            }
        }

        // Resolves the instance a renderer launch operation targets, or throws if the instance is gone.
        private MinecraftGameInstance GetLaunchInstance(string instanceId)
        {
            // Exists is checked first so a missing instance ends in a ReasonException with
            // General rather than in whatever Get does for an unknown id.
            var instance = _gameInstanceRepository.Exists(instanceId)
                ? _gameInstanceRepository.Get<MinecraftGameInstance>(instanceId)
                : null;

            if (instance == null)
                throw new ReasonException(OperationErrorReason.General.ToString(), $"Minecraft instance {instanceId} not found");

            return instance;
        }

        #endregion

        #region Minecraft

        /// <summary>
        /// Only the queueing is inside the try block: a failure while fetching or enqueuing is
        /// logged and rethrown with its original stack. Failures of the repair itself happen later
        /// on the task manager.
        /// </summary>
        public void RepairInstance(string guid)
        {
            try
            {
                var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(guid);
                var repairVersionInstallTask = new MinecraftRepairVersionInstallTask(null, instance);

                _gameInstanceInstallTaskManager.Enqueue(repairVersionInstallTask);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// The null check throws only when Get returns null for the guid.
        /// </summary>
        public void DeleteModpack(string guid, bool deleteBackups)
        {
            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(guid) ?? throw new Exception("Minecraft Instance not found");
            _gameInstanceInstallTaskManager.Enqueue(_minecraftInstallTaskFactory.CreateDeleteProfileInstallTask(instance, deleteBackups));
        }

        /// <summary>
        /// A negative fileId selects the instance's UpdateFileID; for example, -1 becomes
        /// UpdateFileID, while 0 is kept as 0. An instance without an installed modpack throws
        /// before anything is queued.
        /// </summary>
        public async Task UpdateModpackAsync(string guid, int fileId, bool asNewInstance)
        {
            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(guid) ?? throw new Exception("Minecraft Instance not found");
            if (instance.InstalledModpack == null)
                throw new Exception($"Minecraft Instance {guid} has no modpack");

            fileId = fileId < 0 ? instance.UpdateFileID : fileId;
            // As a new instance, the modpack is created from the same project with no name and the
            // Default install source; otherwise the instance is updated in place through a queued
            // task.
            if (asNewInstance)
                await CreateModpackAsync(instance.ModpackProjectID, fileId, null, Domain.Games.InstallSource.Default);
            else
                _gameInstanceInstallTaskManager.Enqueue(_minecraftInstallTaskFactory.CreateModpackUpdateInstallTask(instance, fileId, true));
        }

        /// <summary>
        /// The launch task runs at once and is awaited, rather than queued. The integer visibility
        /// and launcher type from the request are cast directly to their enum types.
        /// </summary>
        public async Task LaunchInstanceAsync(LaunchMinecraftInstanceRequest data)
        {
            var instance = GetLaunchInstance(data.MinecraftInstanceGuid);
            var command = new LaunchModpackCommand((MinecraftLauncherVisibilityOption)data.LauncherVisibility, (LauncherType)data.LauncherType, data.ShowGameLog, data.ResolutionHeight, data.ResolutionWidth,
                data.AdditionalJavaArguments, data.TerminateRunningProcesses, data.JavaInstallationPath, data.EnvironmentVariables);
            await _minecraftInstallTaskFactory.CreateLaunchMinecraftTask(null, instance, command).RunImmediatelyAsync();
        }

        public async Task LaunchVanillaAsync(bool terminateRunningProcesses)
        {
            // Uses the enums' default values, no game log, a zero resolution and no extra Java
            // arguments. Only the termination flag comes from the caller.
            var command = new LaunchModpackCommand(default, default, false, 0, 0, null, terminateRunningProcesses);
            await _minecraftInstallTaskFactory.CreateLaunchVanillaMinecraftTask(null, command).RunImmediatelyAsync();
        }

        /// <summary>
        /// Runs the repair task at once and awaits it, instead of queuing it.
        /// </summary>
        public async Task RepairInstallationAsync(bool terminateRunningProcesses)
        {
            await _minecraftInstallTaskFactory.CreateMinecraftRepairInstallTask(null, terminateRunningProcesses).RunImmediatelyAsync();
        }

        public void DuplicateModpack(string guid)
        {
            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(guid) ?? throw new Exception("Minecraft Instance not found");
            // The duplicate task receives the instance's current name.
            _gameInstanceInstallTaskManager.Enqueue(_minecraftInstallTaskFactory.CreateDuplicateProfileInstallTask(instance, instance.Name));
        }

        public void ImportInstance(string sourceZipPath, bool deleteSource)
        {
            // The file's existence is checked only here, before the import task is queued.
            if (!File.Exists(sourceZipPath))
                throw new Exception("Import file not found");

            _gameInstanceInstallTaskManager.Enqueue(_minecraftInstallTaskFactory.CreateMinecraftInstanceImportInstallTask(sourceZipPath, deleteSource));
        }

        public async Task<Guid> CreateCustomInstanceAsync(CreateModpackRequestModel data)
        {
            // The mapped request goes to the install service, and its returned string is parsed as
            // a Guid. Guid.Parse throws when that string is null or not in a GUID format.
            return Guid.Parse(await _minecraftModpackInstallService.CreateModpackAsync(_modelMapper.Map<Domain.Modpacks.Create.CreateModpackArgs>(data)));
        }

        /// <summary>
        /// The export is not awaited: this method returns at once, and a faulted export is only
        /// logged, so the caller never sees the failure.
        /// </summary>
        public void ExportInstance(string guid, ExportModpackRequestModel request)
        {
            var command = _modelMapper.Map<Domain.Modpacks.Export.ExportModpackCommand>(request);
            // Set after mapping, so the guid overrides any ModpackId the mapper produced.
            command.ModpackId = guid;
            _modpacksExportService.ExportModpack((int)Domain.Games.GameId.Minecraft, command)
                .ContinueWith(t => _logger.Error(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        public async Task UpdateInstanceModloaderVersionAsync(string guid, string version)
        {
            try
            {
                var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(guid);
                // Forge and NeoForge versions are combined with the instance's game version before
                // the lookup; the versions of other loaders are looked up exactly as given.
                if (instance.BaseModLoader?.Type == ModLoaderType.Forge || instance.BaseModLoader?.Type == ModLoaderType.NeoForge)
                {
                    version = MinecraftModloaderHelpers.BuildModLoaderNameWithVersion(version, instance.GameVersion);
                }
                
                var results = await _addonServiceClient.GetModloaderAsync(version);
                var modloader = results != null ? _modelMapper.Map<MinecraftModLoaderVersion>(results) : null;

                // A null service response and a null mapping both end here. The exception is
                // logged and rethrown by the catch below, and the instance is left unchanged.
                if (modloader == null)
                {
                    throw new Exception($"UpdateMinecraftInstanceModloaderVersion(): Modloader '{version}' not found.");
                }

                // The game version is kept as it is; only the mod loader changes.
                instance.ChangeMinecraftVersion(instance.GameVersion, modloader);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// The addon is found by its ModID, but the task receives the installed entry's ID. When
        /// several entries share a ModID, the first match is used.
        /// </summary>
        public void UpdateInstalledAddonEnabled(string guid, int addonId, bool enabled)
        {
            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(guid);
            var addon = instance.InstalledMods.FirstOrDefault(a => a.ModID == addonId)
                ?? throw new Exception($"Addon: {addonId} not found for instance: {guid}");
            // Runs at once so a failure reaches the caller, then the instances are saved.
            _changeProjectActiveStateTaskFactory.ChangeProjectActiveStateTask(null, (int)Domain.Games.GameId.Minecraft, guid, addon.ID, enabled)
                .RunImmediatelyAsync().GetAwaiter().GetResult();
            _gameInstanceRepository.SaveToDisk();
        }

        public string GetInstanceCrashlog(string guid)
        {
            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(guid);
            // Picks the crash log with the newest CreationTime and returns only its Name. The
            // result is null when the collection is null or empty.
            return instance.GetCrashlogCollection()?.OrderByDescending(f => f.CreationTime).FirstOrDefault()?.Name;
        }

        public async Task SubmitInstanceCrashlogAsync(string guid, SubmitMinecraftInstanceCrashlogRequest request)
        {
            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(guid) ?? throw new Exception("Minecraft Instance not found");
            // The service answers the address to upload to; when it answers none, nothing is queued.
            var uploadAddress = await _addonServiceClient.CreateCrashlogAsync(DateTime.UtcNow, request.Reporter, instance.ModpackProjectID, instance.ModpackFileID, request.Message, request.Filename)
                ?? throw new Exception($"Crash log of Minecraft Instance {guid} was not registered");
            // The queued task carries the address returned by the service, along with the
            // request's file, reporter and message.
            _gameInstanceInstallTaskManager.Enqueue(new MinecraftSubmitCrashlogTask(null, instance, request.Filename, request.Reporter, request.Message, uploadAddress));
        }

        /// <summary>
        /// A null or empty path, or a path that BuildFromJavaPath cannot resolve, gives null.
        /// Otherwise the model is built with 0 as its second argument.
        /// </summary>
        public Radium.Minecraft.DesktopService.Models.MinecraftJavaInfoModel GetJavaVersionInfoModel(string selectedJavaVersion)
        {
            var javaInfo = string.IsNullOrEmpty(selectedJavaVersion) ? null : JavaInfo.BuildFromJavaPath(selectedJavaVersion);
            return javaInfo == null ? null : new Radium.Minecraft.DesktopService.Models.MinecraftJavaInfoModel(javaInfo, 0);
        }

        #endregion

        #region Helpers

        private void InitGameInstance()
        {
            // init thread limit
            var threadLimit = getSimultaneousDownloadsAllowed();
            // The limit must be set before Start so that the manager runs with it from its first
            // task.
            _gameInstanceInstallTaskManager.Config.ThreadLimit = threadLimit;
            _gameInstanceInstallTaskManager.Start();
        }

        private static int getSimultaneousDownloadsAllowed()
        {
            // Both a missing setting and a stored null give 2; a stored 5 gives 5.
            return ElectronSettingsManager.Instance.GetSetting<int?>(s => s.AddonSettings.SimultaneousDownloads, 2) ?? 2;
        }

        private void InitPeriodicTasks()
        {
            _logger.Info("Initializing tasks");

            var instancesTask = new PeriodicTask
            {
                RunActionAsync = () => _minecraftPeriodicTasks?.DoPeriodicTasksAsync() ?? Task.CompletedTask
            };
            periodicTasks.Implementation.RegisterTask(instancesTask);

            // The task is registered before the timer starts, so it is in place for the first
            // tick.
            periodicTasks.StartTimer();
        }

        #endregion

        /// <summary>
        /// Subscribes the same four handlers that UnregisterPubSubEvents removes; the two lists
        /// must stay in step.
        /// </summary>
        private void RegisterPubSubEvents()
        {
            MinecraftPubSub.MinecraftInstanceTaskProgressChanged += MinecraftPubSub_MinecraftInstanceTaskProgressChanged;
            MinecraftPubSub.MinecraftInstanceTaskCompleted += MinecraftPubSub_MinecraftInstanceTaskCompleted;
            MinecraftPubSub.MinecraftLauncherInstallCompleted += MinecraftPubSub_MinecraftLauncherInstallCompleted;
            MinecraftPubSub.MinecraftLauncherInstallProgressChanged += MinecraftPubSub_MinecraftLauncherInstallProgressChanged;
        }

        private void UnregisterPubSubEvents()
        {
            MinecraftPubSub.MinecraftInstanceTaskProgressChanged -= MinecraftPubSub_MinecraftInstanceTaskProgressChanged;
            MinecraftPubSub.MinecraftInstanceTaskCompleted -= MinecraftPubSub_MinecraftInstanceTaskCompleted;
            MinecraftPubSub.MinecraftLauncherInstallCompleted -= MinecraftPubSub_MinecraftLauncherInstallCompleted;
            MinecraftPubSub.MinecraftLauncherInstallProgressChanged -= MinecraftPubSub_MinecraftLauncherInstallProgressChanged;
        }

        /// <summary>
        /// Only the event's Reason is forwarded.
        /// </summary>
        private void MinecraftPubSub_MinecraftLauncherInstallProgressChanged(object sender, MinecraftLauncherInstallProgressEventArgs e)
        {
            _delegate.OnMinecraftLauncherInstallProgress(e.Reason);
        }

        /// <summary>
        /// Null values pass through: a null request stays null, and an instance that cannot be
        /// resolved is sent as null.
        /// </summary>
        private void MinecraftPubSub_MinecraftInstanceTaskProgressChanged(object sender, MinecraftInstanceTaskProgressChangedEventArgs e)
        {
            var minecraftInstance = SafeGetInstanceByGuid(e.GameInstance, e.GameInstanceGuid);
            var request = e.Request is null ? null : _modelMapper.Map<InstallProjectRequest>(e.Request);
            _delegate.OnMinecraftInstanceTaskProgressChanged(e.Reason, e.GameInstanceGuid, minecraftInstance, e.Token, request);
        }

        private void MinecraftPubSub_MinecraftInstanceTaskCompleted(object sender, MinecraftInstanceTaskCompletedEventArgs e)
        {
            var minecraftInstance = SafeGetInstanceByGuid(e.GameInstance, e.MinecraftInstanceGuid);
            _delegate.OnMinecraftInstanceTaskCompleted(e.Reason, e.Message, e.MinecraftInstanceGuid, minecraftInstance, e.ErrorReason, e.Name);
        }

        /// <summary>
        /// The whole event args object is forwarded unchanged.
        /// </summary>
        private void MinecraftPubSub_MinecraftLauncherInstallCompleted(object sender, MinecraftLauncherInstallCompletedEventArgs e)
        {
            _delegate.OnMinecraftLauncherInstallComplete(e);
        }

        /// <summary>
        /// Prefers the instance carried by the event and falls back to a TryGet by guid. Any
        /// exception, whether from lookup or mapping, turns into null, so a failure here never
        /// propagates back to whoever raised the pub/sub event.
        /// </summary>
        private MinecraftInstanceModel SafeGetInstanceByGuid(MinecraftGameInstance minecraftGameInstance, string guid)
        {
            try
            {
                var instance = minecraftGameInstance ?? (_gameInstanceRepository.TryGet<MinecraftGameInstance>(guid, out var repositoryInstance) ? repositoryInstance : null);
                return instance != null
                    ? _minecraftInstanceMapper.Map(instance)
                    : null;
            }
            catch
            {
                return null;
            }
        }
    }
}
