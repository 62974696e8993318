/*
 * Brings the agent up once from optional settings: it points RadiumApp's data folder at an agent
 * subfolder, pushes addon and Minecraft settings into their services, initializes the
 * GarreVikWrapper and publishes AgentInitializedEvent. Initialize runs this on the thread pool and
 * shares the running task through _initTask, while _initialized makes later calls return at once.
 * VerifyInitialization waits on a pending start and throws if none succeeded, and Dispose tears
 * the wrapper down and clears the flag.
 */
using Dratavo.AppService.Minecraft;
using Dratavo.Common.Sentry;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Lifetime;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Radium;
using Dratavo.TechService;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.Plugin.App.Services
{
    internal class InitializationService : IInitializationService, IDisposable
    {
        public bool IsInitialized => _initialized;

        public InitializationService(ILogger logger, ISentryService sentryService, GarreVikWrapper garreVikWrapper, IEventBusService eventBusService, IModSettingsService modSettingsService, IMinecraftSettingsService minecraftSettingsService, IModelMapper modelMapper, ITwitchMigration twitchMigration)
        {
            _logger = logger;
            _sentryService = sentryService;
            _garreVikWrapper = garreVikWrapper;
            _eventBusService = eventBusService;
            _modSettingsService = modSettingsService;
            _minecraftSettingsService = minecraftSettingsService;
            _modelMapper = modelMapper;
            _twitchMigration = twitchMigration;
        }

        public Task Initialize(InitializationSettings settings)
        {
            // Once a run has succeeded, every later call returns a completed task and ignores the
            // new settings.
            if (_initialized)
            {
                return Task.CompletedTask;
            }

            // A start that fails fast can clear _initTask before it is stored below, so a stored
            // task is handed back only while it is still running.
            if (_initTask != null && !_initTask.IsCompleted)
            {
                return _initTask;
            }

            // Errors inside the run are logged, sent to Sentry and rethrown wrapped in
            // InitializationException, so awaiting callers see that type.
            return _initTask = Task.Run(async () =>
            {
                try
                {
                    // Checked again inside the run, since an earlier run may have finished between
                    // the outer check and this task starting.
                    if (_initialized)
                    {
                        return;
                    }

                    // Each settings section is optional and a null settings object skips them all;
                    // on Windows an AppDataPath of C:\App yields C:\App\agent.
                    if (settings?.Global?.AppDataPath is string appDataPath)
                    {
                        RadiumApp.DataPath = Path.Combine(appDataPath, "agent");
                    }

                    if (settings?.Addons != null)
                    {
                        var addonsSettings = _modelMapper.Map<ModSettings>(settings.Addons);
                        _modSettingsService.Update(addonsSettings);
                    }

                    if (settings?.Minecraft != null)
                    {
                        _minecraftSettingsService.CreateOrUpdate(settings.Minecraft);
                    }

                    // Init receives a non-null object even when the caller passed null, a freshly
                    // constructed one in that case.
                    settings = AssureSettingsObjectExists(settings);
                    await _garreVikWrapper.Init(settings);
                    // The flag is set before the event is published, so if Publish throws the task
                    // faults yet later calls still treat the agent as initialized.
                    _initialized = true;

                    await _eventBusService.Publish(new AgentInitializedEvent());
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed initializing the agent");
                    _sentryService.CaptureException(ex);
                    throw new InitializationException(ex);
                }
                finally
                {
                    // Clearing the task in every outcome lets a failed start be retried by the
                    // next Initialize call.
                    _initTask = null;
                }
            });
        }

        public void Dispose()
        {
            try
            {
                // The flag is reset even if the wrapper's Dispose throws; _initTask is left as it
                // is.
                _garreVikWrapper?.Dispose();
            }
            finally
            {
                _initialized = false;
            }
        }

        public async Task VerifyInitialization()
        {
            if (_initialized)
            {
                return;
            }
            // Read into a local because the run's finally may set _initTask to null meanwhile; a
            // failed run rethrows its InitializationException here.
            if (_initTask is Task initTask)
            {
                await initTask;
            }
            // Reached with no pending start, for example after an earlier run failed and cleared
            // _initTask.
            if (_initialized == false)
            {
                throw new InitializationException("not initialized");
            }
        }

        public Task MigrateTwitchAsync(bool overrideExisting)
        {
            return Task.Run(() => _twitchMigration.Migrate(overrideExisting));
        }

        private static InitializationSettings AssureSettingsObjectExists(InitializationSettings settings)
        {
            if (settings == null)
            {
                settings = new InitializationSettings();
            }

            return settings;
        }

        private Task _initTask;
        private bool _initialized;

        private readonly ILogger _logger;
        private readonly ISentryService _sentryService;
        private readonly GarreVikWrapper _garreVikWrapper;
        private readonly IEventBusService _eventBusService;
        private readonly IModSettingsService _modSettingsService;
        private readonly IMinecraftSettingsService _minecraftSettingsService;
        private readonly IModelMapper _modelMapper;
        private readonly ITwitchMigration _twitchMigration;
    }
}
