/*
 * Startup and shutdown host for the mods agent. The constructor takes its services from the
 * container, sets up Radium logging and pushes default mod settings into ElectronSettingsManager.
 * Init then maps the incoming settings and configures the service key, the auth token and the log
 * level, followed by settings, network and the addon client. After that it brings up games, the
 * local database, project operations, projects, game instances and modpacks, optional game
 * detection, installed mods, Minecraft and optional Discord presence, and starts the periodic
 * timer last. Dispose runs Shutdown once, logging failures instead of throwing them.
 */
using Dratavo.Domain.Projects;
using Dratavo.Platform.Adapter;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games;
using Dratavo.Radium.Games.Instance;
using Dratavo.Common.Sentry;
using Dratavo.Domain.Analytics;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Model.Mapping;
using Dratavo.Server.Communication;
using Dratavo.Server.Communication.Networking;
using Dratavo.Domain;
using Dratavo.Domain.Settings;
using Dratavo.Domain.Settings.Global;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Logging;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Utilities;
using Dratavo.AppService.Minecraft;
using Dratavo.AppService.Mods;
using Dratavo.AppService.Sync;
using Dratavo.TechService.Discord;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Dratavo.Db;

namespace Dratavo.Plugin.App
{
    internal class GarreVikWrapper : IDisposable
    {
        /// <summary>
        /// Set only after Shutdown has run from Dispose(true), so a second Dispose returns without
        /// repeating the shutdown steps.
        /// </summary>
        private bool _isDisposed;
        private readonly ILogger _logger;
        private readonly IModelMapper _modelMapper;
        private readonly ISettingsRepository _settingsRepository;
        private readonly IGameRepository _gameRepository;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IGameInstanceInitializationService _gameInstanceInitializationService;
        private readonly IModpackInstanceInitializationService _modpackInstanceInitializationService;
        private readonly IDatabaseInitializationService _databaseInitializationService;
        private readonly IProjectOperationStartupService _projectOperationStartupService;
        private readonly ISentryService _sentryService;
        private PeriodicTasks _periodicTasks;
        private readonly IModPeriodicTasks _modPeriodicTasks;
        private readonly IAddonServiceClient _addonServiceClient;
        private readonly IProjectRepository _projectRepository;
        private readonly INetworkManager _networkManager;
        private IDiscordRPCService _discordRPCService;
        private readonly GameService _gameService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Assigned once in the constructor; Init calls its Initialize only after stored game
        /// instances are loaded and optional detection has run.
        /// </summary>
        public IInstalledModsAppService InstalledAddons { get; private set; }

        public IAddonSyncAppService AddonSync { get; private set; }

        public IMinecraftAppService Minecraft { get; private set; }

        public GarreVikWrapper(
            ILogger logger,
            IModelMapper modelMapper,
            ISettingsRepository settingsRepository,
            IInstalledModsAppService installedModsAppService,
            IAddonSyncAppService addonSyncAppService,
            IMinecraftAppService minecraftAppService,
            IGameRepository gameRepository,
            IGameInstanceRepository gameInstanceRepository,
            IGameInstanceInitializationService gameInstanceInitializationService,
            IModpackInstanceInitializationService modpackInstanceInitializationService,
            IDatabaseInitializationService databaseInitializationService,
            IProjectOperationStartupService projectOperationStartupService,
            PeriodicTasks periodicTasks,
            IModPeriodicTasks modPeriodicTasks,
            IAddonServiceClient addonServiceClient,
            IProjectRepository projectRepository,
            IMinecraftSettingsFactory minecraftSettingsFactory,
            INetworkManager networkManager,
            IDiscordRPCService discordRPCService,
            GameService gameService,
            IAnalyticsService analyticsService,
            ISentryService sentryService)
        {
            // Runs before any field is assigned, so Radium logging to RadiumApp.LogPath is in
            // place before the settings update below.
            RadiumLogProvider.SetupLogging(RadiumApp.LogPath);

            _logger = logger;
            _modelMapper = modelMapper;
            _settingsRepository = settingsRepository;
            InstalledAddons = installedModsAppService;
            AddonSync = addonSyncAppService;
            Minecraft = minecraftAppService;
            _gameRepository = gameRepository;
            _gameInstanceRepository = gameInstanceRepository;
            _gameInstanceInitializationService = gameInstanceInitializationService;
            _modpackInstanceInitializationService = modpackInstanceInitializationService;
            _databaseInitializationService = databaseInitializationService;
            _projectOperationStartupService = projectOperationStartupService;
            _periodicTasks = periodicTasks;
            _modPeriodicTasks = modPeriodicTasks;
            _addonServiceClient = addonServiceClient;
            _projectRepository = projectRepository;
            _networkManager = networkManager;
            _discordRPCService = discordRPCService;
            _gameService = gameService;
            _analyticsService = analyticsService;
            _sentryService = sentryService;

            // Seeds default mod settings: 2097152 bytes (2 × 1024 × 1024, i.e. 2 MiB) of backup
            // space, two simultaneous downloads and an update frequency of 3600 seconds (one
            // hour). The content path is the user profile path formatted into the folder mask.
            ElectronSettingsManager.Instance.UpdateSettings(new ElectronSettings
            {
                MinecraftSettings = minecraftSettingsFactory.Create(),
                AddonSettings = new ModSettings
                {
                    BackupSpaceInBytes = 2097152,
                    SimultaneousDownloads = 2,
                    UpdateFrequencyInSecs = 3600,
                    AppContentPath = string.Format(Utilities.Constants.LandezoFolderNameRootDirectoryMask, Common.IO.Utility.GetUserProfilePath())
                }
            });
        }

        /// <summary>
        /// Expected to run once after construction, before the exposed app services are used. Each
        /// stage relies on earlier ones having run; for example, the addon client is handed the key
        /// and URL that were set just above it.
        /// </summary>
        public async Task Init(InitializationSettings settings)
        {
            _logger.Info($"Initializing Dratavo Mods Agent");

            // Global and per-game settings arrive as transport models and are mapped to domain
            // types. The unmapped settings.Global is still read below for UserInfo and Priority.
            var global = _modelMapper.Map<GlobalSettings>(settings.Global);
            var games = _modelMapper.Map<IEnumerable<GameSettings>>(settings.Games);

            // The key goes into Radium's static system settings first, and the addon client is
            // initialized from that same static value a few steps later.
            Radium.Settings.System.CfCore.Ak = global.CommunicationSettings.LegendaryKey;
            // Installs the global auth provider with the user's token; the same method can be
            // called again later to swap the token.
            UpdateClientSessionInfo(settings.Global.UserInfo);
            ServicesConfiguration.LogProvider = new RadiumLogProvider();
            // Converted through int, so the two LogLevel enums must keep matching numeric values
            // for the level to carry over correctly.
            Logger.LogLevel = (Dratavo.Logging.LogLevel)(int)global.Advanced.LogLevel;

            // Settings are stored before network, addon client and repositories are initialized.
            _settingsRepository.Initialize(global, games);

            // The network manager gets a one-element list holding the same CfCore URL that the
            // addon client receives.
            _networkManager.Initialize(new[] { global.CommunicationSettings.CfCoreUrl });
            _addonServiceClient.Initialize(
                global.CommunicationSettings.CfCoreUrl,
                Radium.Settings.System.CfCore.Ak,
                global.AppProperties.UserAgent);

            // Game definitions load before any database, project or instance work.
            await _gameRepository.InitializeAsync(true, true);

            _logger.Info("Initializing local databases...");
            // Database failures take two paths. A TypeInitializationException (SQLite type
            // initialization, per the log text) is logged and sent to analytics and Sentry, and
            // Init continues without rethrowing. Any other exception is logged and sent to
            // analytics, then rethrown, ending Init before projects or instances load.
            try
            {
                await _databaseInitializationService.InitializeAsync();
            }
            catch (TypeInitializationException typeInitEx)
            {
                _logger.Error(typeInitEx, "Failed to initialize local databases due to SQLite type initialization.");

                var analyticsEvent = new ErrorAnalyticsEvent(null, $"{Domain.Analytics.Errors.GeneralErrorType.SqliteInitializationFailed}");
                await _analyticsService.TrySendEventAsync("cf_error_v2", analyticsEvent);

                _sentryService.CaptureException(typeInitEx);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to initialize local databases");

                var analyticsEvent = new ErrorAnalyticsEvent(null, $"{Domain.Analytics.Errors.GeneralErrorType.SqliteInitializationFailed}");
                await _analyticsService.TrySendEventAsync("cf_error_v2", analyticsEvent);

                // Re-throw the exception to terminate the initialization process.
                throw;
            }

            // Failures here are logged and reported to analytics but not rethrown, so Init carries
            // on to loading projects and instances.
            try
            {
                await _projectOperationStartupService.InitializeAsync();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to initialize project operation startup service");

                var analyticsEvent = new ErrorAnalyticsEvent(null, $"{Domain.Analytics.Errors.GeneralErrorType.ProjectStartupServiceInitializationFailed}");
                await _analyticsService.TrySendEventAsync("cf_error_v2", analyticsEvent);
            }

            // Projects load before game instances, and game instances before modpacks. The
            // instance step takes Priority from the unmapped settings.Global.
            await _projectRepository.InitializeAsync(false, false);
            await _gameInstanceInitializationService.InitializeAsync(settings.Global.Priority);
            await _modpackInstanceInitializationService.Initialize();

            // Detection runs only when enabled and only after stored instances are initialized, so
            // the count taken before detection reflects instances already loaded.
            if(global.EnableGameAutoDetection)
                RunStartupGameDetection();

            InstalledAddons.Initialize();
            await Minecraft.InitializeAsync();

            // Discord presence is optional: if initialization throws, the error is logged and
            // startup still finishes.
            if(global.EnableDiscordRichPresence)
            {
                try
                {
                    _discordRPCService.Initialize();
                }
                catch(Exception e)
                {
                    _logger.Error(e, "Error initializing Discord RPC client.");
                }
            }

            // Started last, so periodic mod work from this class begins only after every step
            // above has finished.
            InitPeriodicTasks();
        }

        /// <summary>
        /// Replaces the global auth provider. A null clientInfo or a null token gives a provider
        /// holding an empty token.
        /// </summary>
        public void UpdateClientSessionInfo(UserClientInfo clientInfo)
        {
            ServicesConfiguration.AuthenticationDataProvider = new RadiumServiceAuthenticationDataProvider(clientInfo?.Token);
            // Logs at most the first two characters of the token; for example "abcdef" logs 'ab',
            // and "a" logs 'a'. With a null clientInfo or token, the ?. chain short-circuits
            // before Substring, and the log shows empty quotes.
            _logger.Info($"update client Info '{clientInfo?.Token?.Substring(0, Math.Min(2, clientInfo.Token.Length))}'...");
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// With disposing false nothing happens and _isDisposed stays false, so a later
        /// Dispose(true) still shuts down. Shutdown catches its own errors, so the flag is set even
        /// when shutdown partly fails.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (!disposing)
            {
                return;
            }

            Shutdown();
            _isDisposed = true;
        }
        #endregion

        /// <summary>
        /// Wraps the mod periodic work in a single PeriodicTask and registers it with the shared
        /// PeriodicTasks implementation before the timer is started.
        /// </summary>
        private void InitPeriodicTasks()
        {
            _logger.Info("Initializing Periodic Tasks");
            var modsPeriodicTask = new PeriodicTask
            {
                RunAction = async () => await _modPeriodicTasks.DoPeriodicTasksAsync()
            };
            
            _periodicTasks.Implementation.RegisterTask(modsPeriodicTask);
            _periodicTasks.StartTimer();
        }

        /// <summary>
        /// Compares the repository count before and after DetectGames, and only growth triggers
        /// SaveToDisk. For example, 4 before and 7 after logs 3 new instances and saves; an equal
        /// or smaller count writes nothing.
        /// </summary>
        private void RunStartupGameDetection()
        {
            _logger.Info("Running startup game detection");

            var sw = Stopwatch.StartNew();

            var gameInstanceCount = _gameInstanceRepository.Count;
            
            _gameService.DetectGames(false);
            
            var newGameInstanceCount = _gameInstanceRepository.Count;
            if (gameInstanceCount < newGameInstanceCount)
            {
                _logger.Info($"Detected {newGameInstanceCount - gameInstanceCount} new game instances");
                
                // If game instances were found, force an update of the database
                // In most cases, this will only happen on a first run of the app
                _gameInstanceRepository.SaveToDisk();
            }

            _logger.Info($"Completed startup game detection. We have a total of {newGameInstanceCount} detected game instances. Operation took {sw.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// Stops periodic tasks, then all install tasks, then the game instance repository. An
        /// exception from the last two is logged and skips any steps after it.
        /// </summary>
        private void Shutdown()
        {
            try
            {
                _logger.Info("Dratavo Mods Agent is shutting down");
                ShutdownPeriodicTasks();
                Radium.InstallManagement.InstallTaskManager.ShutdownAll();
                _gameInstanceRepository.Shutdown();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Shutdown error");
            }
        }

        /// <summary>
        /// Catches its own errors, so a failed timer exit is logged and Shutdown still goes on to
        /// the install tasks and the repository.
        /// </summary>
        private void ShutdownPeriodicTasks()
        {
            try
            {
                _periodicTasks.Exit();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Shutdown tasks error");
            }
        }
    }
}
