using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Common.Base;
using Dratavo.Radium.Desktop.Adapters;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Settings;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;
using Dratavo.Logging;

namespace Dratavo.Radium.Desktop {
    /// <summary>
    /// Wrapper class allows addin authors to call all Radium methods.
    /// </summary>
    public class Laguna {
        /// <summary>
        /// Enables or disables whether the the main window is shown the entire time Radium is running.
        /// </summary>
        public const bool HideMainWindow = true;

        /// <summary>
        /// Queue of events that are fired before initialization. These are replayed at during initialization.
        /// </summary>
        private readonly ConcurrentQueue<EventProxyEventArgs> _queuedEvents = new ConcurrentQueue<EventProxyEventArgs>();

        /// <summary>
        /// Gets the singleton instance of the laguna wrapper.
        /// </summary>
        private static readonly Lazy<Laguna> Instance = new Lazy<Laguna>(() => new Laguna());

        /// <summary>
        /// Event fired when one of the adapter events is fired. This event event is proxied to allow for buffering before full initialization.
        /// </summary>
        public static EventHandler<EventProxyEventArgs> EventFired;

        /// <summary>
        /// Gets or sets a value indicating whether initialize is complete.
        /// </summary>
        private volatile bool _initialized;

        /// <summary>
        /// Gets or sets whether Radium is initialized.
        /// </summary>
        private volatile bool _isRadiumInitialized;

        /// <summary>
        /// Proxy router for adapter calls.
        /// </summary>
        private readonly Router _router;

        /// <summary>
        /// Listens for adapter events.
        /// </summary>
        private readonly DesktopAdaptersEventListener _adapterEventListener;

        /// <summary>
        /// All adapters.
        /// </summary>
        private readonly Dictionary<Type, IDesktopAdapter> _adapters;

        /// <summary>
        /// Adapter for the addon service.
        /// </summary>
        private readonly AddonAdapter _addons;

        /// <summary>
        /// Adapter for the keybind service.
        /// </summary>
        private readonly KeybindAdapter _keybind;

        /// <summary>
        /// Adapter for the voice service.
        /// </summary>
        private readonly VoiceAdapter _voice;

        /// <summary>
        /// Adapter for the audio devices.
        /// </summary>
        private readonly AudioDeviceAdapter _audioDevices;

        /// <summary>
        /// Adapter for the test service.
        /// </summary>
        private readonly TestAdapter _test;

        /// <summary>
        /// Adapter for the session service.
        /// </summary>
        private readonly SessionAdapter _session;

        /// <summary>
        /// Adapter for the window service.
        /// </summary>
        private readonly WindowAdapter _window;

        /// <summary>
        /// Adapter for the reporting service.
        /// </summary>
        private readonly ReportingAdapter _reporting;

        /// <summary>
        /// Adapter for the toast service.
        /// </summary>
        private readonly ToastAdapter _toasts;

        /// <summary>
        /// Adapter for the game identity service.
        /// </summary>
        private readonly GameIdentityAdapter _gameIdentity;

        /// <summary>
        /// Adapter for the game service.
        /// </summary>
        private readonly GameAdapter _game;

        /// <summary>
        /// Adapter for the update service.
        /// </summary>
        private readonly UpdateAdapter _update;

        /// <summary>
        /// Adapter for the settings service.
        /// </summary>
        private readonly SettingsAdapter _settings;

        /// <summary>
        /// Adapter for the effects manager service.
        /// </summary>
        private readonly SoundAdapter _sounds;

        /// <summary>
        /// Adapter for the storage service.
        /// </summary>
        private readonly StorageAdapter _storage;

        /// <summary>
        /// Adapter for the overlay service.
        /// </summary>
        private readonly OverlayAdapter _overlay;

        /// <summary>
        /// Adapter for the process service.
        /// </summary>
        private readonly ProcessAdapter _process;

        /// <summary>
        /// Adapter for the help service.
        /// </summary>
        private readonly HelpAdapter _help;

        /// <summary>
        /// Adapter for the plugin service.
        /// </summary>
        private readonly PluginAdapter _plugins;

        /// <summary>
        /// Adapter for the command service.
        /// </summary>
        private readonly CommandAdapter _commands;

        /// <summary>
        /// Adapter for the voice client service.
        /// </summary>
        private readonly VoiceClientAdapter _voiceClient;

        /// <summary>
        /// Gets or sets whether an idle time change is currently being handled.
        /// </summary>
        private volatile bool _isHandlingIdleChanged;


        /// <summary>
        /// Prevents a default instance of the <see cref="Laguna"/> class from being created.
        /// </summary>
        private Laguna() {
            this._adapters = new Dictionary<Type, IDesktopAdapter>();

            // Concrete Adapters
            this._addons = new AddonAdapter();
            this._keybind = new KeybindAdapter();
            this._voice = new VoiceAdapter();
            this._audioDevices = new AudioDeviceAdapter();
            this._test = new TestAdapter();
            this._session = new SessionAdapter();
            this._window = new WindowAdapter();
            this._reporting = new ReportingAdapter();
            this._toasts = new ToastAdapter();
            this._gameIdentity = new GameIdentityAdapter();
            this._game = new GameAdapter();
            this._update = new UpdateAdapter();
            this._settings = new SettingsAdapter();
            this._sounds = new SoundAdapter();
            this._storage = new StorageAdapter();
            this._overlay = new OverlayAdapter();
            this._process = new ProcessAdapter();
            this._help = new HelpAdapter();
            this._plugins = new PluginAdapter();
            this._commands = new CommandAdapter();
            this._voiceClient = new VoiceClientAdapter();

            this._router = new Router();
            this._adapterEventListener = new DesktopAdaptersEventListener();
            // The handler is attached before any adapter is registered, so events from the first
            // Listen call onward are captured and buffered rather than lost.
            this._adapterEventListener.EventFired += this.LaguaRouteEvent;

            // Link them to this instance, and initialize the router and event proxies.
            this.AddExternalAdapterImpl<AddonAdapter, IAddonAdapter>(this._addons);
            this.AddExternalAdapterImpl<KeybindAdapter, IKeybindAdapter>(this._keybind);
            this.AddExternalAdapterImpl<TestAdapter, ITestAdapter>(this._test);
            this.AddExternalAdapterImpl<SessionAdapter, ISessionAdapter>(this._session);
            // This overload registers the adapter under its concrete type rather than a separate
            // interface. The router then exposes the concrete type's members directly.
            this.AddExternalAdapterImpl<VoiceClientAdapter>(this._voiceClient);
            this.AddExternalAdapterImpl<AudioDeviceAdapter, IAudioDeviceAdapter>(this._audioDevices);
            this.AddExternalAdapterImpl<VoiceAdapter>(this._voice);
            this.AddExternalAdapterImpl<WindowAdapter, IWindowAdapter>(this._window);
            this.AddExternalAdapterImpl<ReportingAdapter, IReportingAdapter>(this._reporting);
            this.AddExternalAdapterImpl<ToastAdapter, IToastAdapter>(this._toasts);
            this.AddExternalAdapterImpl<GameIdentityAdapter, IGameIdentityAdapter>(this._gameIdentity);
            this.AddExternalAdapterImpl<GameAdapter, IGameAdapter>(this._game);
            this.AddExternalAdapterImpl<UpdateAdapter, IUpdateAdapter>(this._update);
            this.AddExternalAdapterImpl<SettingsAdapter, ISettingsAdapter>(this._settings);
            this.AddExternalAdapterImpl<StorageAdapter, IStorageAdapter>(this._storage);
            this.AddExternalAdapterImpl<OverlayAdapter, IOverlayAdapter>(this._overlay);
            this.AddExternalAdapterImpl<HelpAdapter, IHelpAdapter>(this._help);
            this.AddExternalAdapterImpl<PluginAdapter, IPluginAdapter>(this._plugins);
            this.AddExternalAdapterImpl<CommandAdapter, ICommandAdapter>(this._commands);
            this.AddExternalAdapterImpl<SoundAdapter, ISoundAdapter>(this._sounds);
            this.AddExternalAdapterImpl<ProcessAdapter, IProcessAdapter>(this._process);

            // The subscription happens only if the periodic task implementation already exists
            // when this singleton is first built. Otherwise idle reporting is never wired up for
            // the process lifetime.
            BasePeriodicTaskImplementation implementation = BaseSingleton<PeriodicTasks>.Instance.Implementation;
            if (implementation != null) {
                implementation.IdleTimeUpdated += this.OnIdleTimeUpdated;
            }
        }

        /// <summary>
        /// Gets a value indicating whether radium is initialized.
        /// </summary>
        public static bool IsRadiumInitialized => Laguna.Instance.Value._isRadiumInitialized;

        #region On System Events

        /// <summary>
        /// Handles the IdleTimeUpdated event of the PeriodicTasks control.
        /// </summary>
        /// <param name="o">The event emitter.</param>
        /// <param name="e">The event arguments.</param>
        private void OnIdleTimeUpdated(object o, TimespanEventArgs e) {
            // This handler runs from the periodic task's event, so exceptions are logged here
            // rather than allowed to propagate into the timer.
            try {
                this.OnIdleTimeUpdated(e.IdleTime);
            } catch (Exception caught) {
                Logger.Error(caught);
            }
        }

        /// <summary>
        /// Handles the IdleTimeUpdated event of the PeriodicTasks control.
        /// </summary>
        /// <param name="idleTimeSpan">The idle duration.</param>
        private void OnIdleTimeUpdated(TimeSpan idleTimeSpan) {
            // Re-entrancy guard: a nested or concurrent update is dropped, not queued, while one
            // is in flight. The check and the set are two separate steps, so two threads can both
            // pass before either sets the flag.
            if (this._isHandlingIdleChanged) {
                return;
            }

            this._isHandlingIdleChanged = true;
            try {
                // Fractional seconds are truncated by the cast, so 90.9 s reports 90. The int cast
                // would overflow only for idle spans longer than about 68 years.
                Laguna.Window.RaiseIdleChanged((int)idleTimeSpan.TotalSeconds);
            } catch (Exception caught) {
                Logger.Error(caught);
            } finally {
                // Clearing in finally keeps the guard from staying stuck true after a failure,
                // which would silence all later idle reports.
                this._isHandlingIdleChanged = false;
            }
        }

        #endregion

        /// <summary>
        /// Notification sent by Radium that indicates that radium is fully initialized.
        /// </summary>
        public static void RadiumInitialized() {
            // The flag must be set before InitializeAdapters, which returns immediately while it
            // is false.
            Laguna.Instance.Value._isRadiumInitialized = true;
            Laguna.InitializeAdapters();
        }

        /// <summary>
        /// Gets the instance of the config windows token.
        /// </summary>
        public static SettingsToken ConfigToken => Laguna.Instance.Value._storage.SettingsToken;

        /// <summary>
        /// Gets config information.
        /// </summary>
        /// <typeparam name="T">The desired return type.</typeparam>
        /// <param name="getter">An accessor func.</param>
        /// <param name="defaultValue">Value to use if the map can't be accessed.</param>
        /// <param name="silent">Disables warning outputs, for awkward calls with expected failure.</param>
        /// <returns>Data in the right format.</returns>
        public static T Config<T>(Func<LagunaSettings, T> getter, T defaultValue = default(T), bool silent = false) {
            try {
                // A null settings object yields the caller's default with an info log. A throwing
                // getter yields the default with a warning unless silent is true.
                LagunaSettings config = Laguna.Instance.Value._storage.GetSettings();
                if (config == null) {
                    Logger.Info("[Radium] Failed to access configuration model for " + typeof(T).FullName);
                    return defaultValue;
                }

                return getter(config);
            } catch (Exception caught) {
                if (!silent) {
                    Logger.Warn("[Radium] Failed to access configuration model.", caught);
                }

                return defaultValue;
            }
        }

        /// <summary>
        /// Updates the config.
        /// </summary>
        /// <param name="setter">The method to update the config with.</param>
        public static void Config(Action<LagunaSettings> setter) {
            try {
                // Unlike the getter overload, this one passes the settings through without a null
                // check. A null settings object reaches the setter, and any exception it throws is
                // only logged.
                setter(Laguna.Instance.Value._storage.GetSettings());
            } catch (Exception caught) {
                Logger.Error(caught, "[Radium] Failed to access configuration model.");
            }
        }

        /// <summary>
        /// Gets AdapterInfos.
        /// </summary>
        public static IDesktopAdapterInfo[] AdapterInfos => Laguna.Instance.Value._router.AdapterInfos;

        /// <summary>
        /// Gets the Addon adapter.
        /// </summary>
        public static AddonAdapter Addons => Laguna.Instance.Value._addons;

        /// <summary>
        /// Gets the keybind adapter.
        /// </summary>
        public static KeybindAdapter Keybind => Laguna.Instance.Value._keybind;

        /// <summary>
        /// Gets the Test adapter.
        /// </summary>
        public static TestAdapter Test => Laguna.Instance.Value._test;

        /// <summary>
        /// Gets the Help adapter.
        /// </summary>
        public static HelpAdapter Help => Laguna.Instance.Value._help;

        /// <summary>
        /// Gets the command adapter.
        /// </summary>
        public static CommandAdapter Commands => Laguna.Instance.Value._commands;

        /// <summary>
        /// Gets the Settings adapter.
        /// </summary>
        public static SettingsAdapter Settings => Laguna.Instance.Value._settings;

        /// <summary>
        /// Gets the EffectsManager adapter.
        /// </summary>
        public static SoundAdapter Sounds => Laguna.Instance.Value._sounds;

        /// <summary>
        /// Gets the session adapter.
        /// </summary>
        public static SessionAdapter Session => Laguna.Instance.Value._session;

        /// <summary>
        /// Gets the voice adapter.
        /// </summary>
        public static VoiceAdapter Voice => Laguna.Instance.Value._voice;

        /// <summary>
        /// Gets the voice client adapter.
        /// </summary>
        public static VoiceClientAdapter VoiceClient => Laguna.Instance.Value._voiceClient;

        /// <summary>
        /// Gets the audio device adapter.
        /// </summary>
        public static AudioDeviceAdapter AudioDevices => Laguna.Instance.Value._audioDevices;

        /// <summary>
        /// Gets the window adapter.
        /// </summary>
        public static WindowAdapter Window => Laguna.Instance.Value._window;

        /// <summary>
        /// Gets the error reporting adapter.
        /// </summary>
        public static ReportingAdapter Reporting => Laguna.Instance.Value._reporting;

        /// <summary>
        /// Gets the game identity adapter.
        /// </summary>
        public static GameIdentityAdapter GameIdentity => Laguna.Instance.Value._gameIdentity;

        /// <summary>
        /// Gets the game adapter.
        /// </summary>
        public static GameAdapter Game => Laguna.Instance.Value._game;

        /// <summary>
        /// Gets the process adapter.
        /// </summary>
        public static ProcessAdapter Process => Laguna.Instance.Value._process;

        /// <summary>
        /// Gets the update adapter.
        /// </summary>
        public static UpdateAdapter Update => Laguna.Instance.Value._update;

        /// <summary>
        /// Gets the storage adapter.
        /// </summary>
        public static StorageAdapter Storage => Laguna.Instance.Value._storage;

        /// <summary>
        /// Gets the toast adapter.
        /// </summary>
        public static ToastAdapter Toasts => Laguna.Instance.Value._toasts;

        /// <summary>
        /// Gets the Plugin adapter.
        /// </summary>
        public static PluginAdapter Plugins => Laguna.Instance.Value._plugins;

        /// <summary>
        /// Gets the Overlay adapter.
        /// </summary>
        public static OverlayAdapter Overlay => Laguna.Instance.Value._overlay;

        /// <summary>
        /// Manually initializes the adapters.
        /// </summary>
        public static void InitializeAdapters() {
            // The method does nothing until RadiumInitialized has set the flag. A caller invoking
            // it early gets no effect, and events keep queuing until the notification arrives.
            if (!Laguna.Instance.Value._isRadiumInitialized) {
                return;
            }

            // The flag is set before the adapters initialize, so events raised during Initialize
            // go straight to EventFired rather than into the queue. As a result they can reach
            // listeners ahead of older queued events, which are only replayed after the loop.
            Laguna.Instance.Value._initialized = true;

            foreach (KeyValuePair<Type, IDesktopAdapter> adapter in Laguna.Instance.Value._adapters) {
                try {
                    adapter.Value.Initialize();
                } catch (Exception caught) {
                    // One failing adapter is logged and skipped, so the rest still initialize and
                    // queued events are still replayed.
                    Logger.Error("[Radium] Failed to initialize adapter.", caught);
                }
            }


            EventProxyEventArgs queuedEvent;
            // Events that arrive while this loop runs can still be queued, because _initialized
            // was set before the loop. The while loop drains them too, so none are stranded. The
            // same event could in principle be enqueued after TryDequeue returns false, and that
            // one waits in the queue.
            while (Laguna.Instance.Value._queuedEvents.TryDequeue(out queuedEvent)) {
                Laguna.Instance.Value.FireExternalEvent(queuedEvent);
            }
        }

        /// <summary>
        /// DO NOT USE THIS!
        /// Some bindings don't handle generics and require a stringly typed request method.
        /// </summary>
        /// <param name="endpoint">The method to call.</param>
        /// <param name="data">The payload to send to the method.</param>
        /// <returns>The result of the call.</returns>
        public static IServiceCallResult Call(string endpoint, IDictionary<string, object> data) {
            // Routes by endpoint name through the router. Failure handling is whatever Router.Call
            // does, since nothing is caught here.
            return Laguna.Instance.Value._router.Call(endpoint, data);
        }

        /// <summary>
        /// Calls the provided method with the laguna wrapper object.
        /// </summary>
        /// <typeparam name="T">The desired return type.</typeparam>
        /// <param name="action">The method to call.</param>
        /// <returns>The desired return.</returns>
        public static IServiceCallResult<T> Call<T>(Func<Laguna, T> action) {
            try {
                // The action receives the singleton itself, and any exception it throws becomes a
                // Failed result instead of propagating.
                T data = action(Laguna.Instance.Value);
                return ServiceCallResult<T>.Success(data);
            } catch (Exception caught) {
                Logger.Error(caught);
                return ServiceCallResult<T>.Failed(caught);
            }
        }

        /// <summary>
        /// Adds an adapter that can be communicated to over the Guna router.
        /// </summary>
        /// <typeparam name="TConcrete">The adapter.</typeparam>
        /// <typeparam name="TInterface">The adapter interface.</typeparam>
        /// <param name="service">An instance of the adapter.</param>
        public static void AddExternalAdapter<TConcrete, TInterface>(TConcrete service)
            where TInterface : IDesktopAdapter
            where TConcrete : TInterface {
            // Duplicates are detected by the router name, the concrete type's short Name. This
            // makes re-adding an already registered adapter a silent no-op. Two different types
            // with the same short name in different namespaces would also be treated as
            // duplicates.
            if (Laguna.Instance.Value._router.AdapterInfos.Any(i => i.Name == typeof(TConcrete).Name)) {
                return;
            }

            Laguna.Instance.Value.AddExternalAdapterImpl<TConcrete, TInterface>(service);
        }

        /// <summary>
        /// Adds radium adapter handling and response for external addons.
        /// </summary>
        /// <typeparam name="TConcrete">The service.</typeparam>
        /// <typeparam name="TInterface">The service interface.</typeparam>
        /// <param name="service">The instance of this service.</param>
        private void AddExternalAdapterImpl<TConcrete, TInterface>(TConcrete service)
            where TInterface : IDesktopAdapter
            where TConcrete : TInterface {
            DesktopAdapterInfo<TInterface> adapterInfo = DesktopAdapterInfo.Create<TInterface>(service);
            // The router key is the short type name, and the _adapters key is the full Type. Both
            // registrations must succeed together, or the router and the initialization set fall
            // out of step.
            this._router.Add(typeof(TConcrete).Name, adapterInfo);
            // Listening begins immediately, so events raised before startup finishes are buffered
            // through LaguaRouteEvent.
            this._adapterEventListener.Listen(service, adapterInfo);
            // Dictionary.Add throws on a duplicate Type. The constructor must therefore register
            // each adapter exactly once, and the public entry point relies on the name check above
            // to avoid this.
            this._adapters.Add(typeof(TConcrete), service);
        }

        /// <summary>
        /// Adds radium adapter handling and response for internal adapters.
        /// </summary>
        /// <typeparam name="T">The service.</typeparam>
        /// <param name="service">The instance of this service.</param>
        private void AddExternalAdapterImpl<T>(T service)
            where T : IDesktopAdapter {
            DesktopAdapterInfo<T> adapterInfo = DesktopAdapterInfo.Create(service);
            this._router.Add(typeof(T).Name, adapterInfo);
            this._adapterEventListener.Listen(service, adapterInfo);
            this._adapters.Add(typeof(T), service);
        }

        /// <summary>
        /// Listens for Radium events.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">Event arguments to pass to the proxy event across the wire.</param>
        private void LaguaRouteEvent(object sender, EventProxyEventArgs e) {
            // _initialized is volatile so that a listener thread sees the flag set by
            // InitializeAdapters. Until it is true, every adapter event is buffered in the
            // concurrent queue, whatever thread raised it.
            if (!this._initialized) {
                // If there are events queued before initialization, queue them and
                // dispatch them during initialization.
                this._queuedEvents.Enqueue(e);
                return;
            }

            this.FireExternalEvent(e);
        }

        /// <summary>
        /// Notify the listening addins of an event in Radium.
        /// </summary>
        /// <param name="e">Event parameters to send.</param>
        private void FireExternalEvent(EventProxyEventArgs e) {
            // The delegate is copied to a local first so that a concurrent unsubscribe cannot null
            // it between the check and the invoke. EventFired is a public static field, so any
            // caller may also reassign it outright.
            EventHandler<EventProxyEventArgs> handle = Laguna.EventFired;
            if (handle != null) {
                handle(this, e);
            }
        }
    }
}
