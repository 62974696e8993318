/*
 * Exposes one entry object whose part APIs (settings, game instances, addons, detection, sync,
 * Minecraft) each hold this instance, plus background operations that report back through
 * callbacks on thread-pool threads. Init schedules InitAsync, which waits for any earlier
 * migration task, then under a lock applies addon and Minecraft settings and initialises the
 * wrapped app with the global settings. The internal VerifyInitialization methods let parts wait
 * for a pending initialization before acting. Dispose releases the parts and the app and clears
 * the initialized flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Logging;
using Dratavo.Plugin.Models;
using Dratavo.Radium.DesktopService.Features.Mods.Settings;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft;

namespace Dratavo.Plugin
{
    public class API : IDisposable
    {
        /// <summary>
        /// Assigned by Init and cleared in InitAsync's finally block; VerifyInitialization awaits
        /// it so calls made during startup wait instead of failing.
        /// </summary>
        private Task _initTask;
        /// <summary>
        /// InitAsync awaits this before taking the lock, so a migration started earlier finishes
        /// before initialization runs; it is never cleared.
        /// </summary>
        private Task _migrateWithTwitchTask;
        private bool _initialized = false;

        /// <summary>
        /// The singular state/communication object
        /// </summary>
        private Dratavo.Plugin.App.GarreVikWrapper _app;

        /// <summary>
        /// The interface through which the application communicates back to the plugin
        /// </summary>
        private readonly IDratavoDelegate _delegate;

        public SettingsAPI Settings { get; private set; }
        public GameInstancesAPI GameInstances { get; private set; }
        public InstalledAddonsAPI InstalledAddons { get; private set; }
        public GameDetectionAPI GameDetection { get; private set; }
        public AddonSyncAPI AddonSync { get; private set; }
        public MinecraftAPI Minecraft { get; private set; }

        /// <summary>
        /// Serialises the body of InitAsync so two overlapping Init calls cannot both initialise:
        /// the second one sees _initialized already set and simply reports success.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// Each part is disposed in Dispose, in the order created here.
        /// </summary>
        private List<PartBaseAPI> _disposableParts = new List<PartBaseAPI>();

        public API(IDratavoDelegate delegate_)
        {
            _delegate = delegate_;

            // Parts are constructed with this instance before _app exists, so their constructors
            // run before any app object is available.
            _disposableParts.Add(Settings = new SettingsAPI(this));
            _disposableParts.Add(GameInstances = new GameInstancesAPI(this));
            _disposableParts.Add(InstalledAddons = new InstalledAddonsAPI(this));
            _disposableParts.Add(GameDetection = new GameDetectionAPI(this));
            _disposableParts.Add(AddonSync = new AddonSyncAPI(this));
            _disposableParts.Add(Minecraft = new MinecraftAPI(this));

            // Created eagerly; InitAsync only creates a new one when Dispose has set this to null.
            _app = new Dratavo.Plugin.App.GarreVikWrapper(_delegate);
        }

        /// <summary>
        /// Returns at once; the callback runs later on a pool thread, reporting success when the
        /// directory already exists and the exception message on failure.
        /// </summary>
        public void CreateFolder(string folder, Callback callback)
        {
            Task.Run(() =>
            {
                try
                {
                    System.IO.Directory.CreateDirectory(folder);
                    callback?.Invoke(new CallbackResult(true, ""));
                }
                catch (Exception e)
                {
                    // handle error
                    callback?.Invoke(new CallbackResult(false, e.Message));
                }
            });
        }

        public void Init(Callback callback)
        {
            Init(null, callback);
        }

        /// <summary>
        /// Returns before initialization completes unless already initialized; a null settings
        /// object is allowed and replaced with defaults inside InitAsync.
        /// </summary>
        public void Init(InitializationSettings settings, Callback callback)
        {
            if(_initialized)
            {
                callback?.Invoke(new CallbackResult(true, ""));
                return;
            }

            _initTask = Task.Run(() => InitAsync(settings, callback));
        }

        /// <summary>
        /// Runs in the background; on failure the callback gets the short message and the full
        /// exception text in the exception field.
        /// </summary>
        public void MigrateTwitch(bool overrideExisting, Callback callback)
        {
            if (_initialized && !(_initTask is null))
            {
                callback?.Invoke(new CallbackResult(false, "already initialized."));
                return;
            }

            _migrateWithTwitchTask = Task.Run(() => {
                try
                {
                    Dratavo.Plugin.App.TwitchMigration.Migrate(overrideExisting);
                    callback?.Invoke(new CallbackResult(true, ""));
                    Logger.Info("Migration success");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Migration error");
                    callback?.Invoke(new CallbackResult(false, ex.Message) { exception = ex.ToString() });
                }
            });
        }

        /// <summary>
        /// Same guard as MigrateTwitch; on success the settings are returned in the result's data
        /// field.
        /// </summary>
        public void GetTwitchMinecraftSettings(Callback<MinecraftSettings> callback)
        {
            if (_initialized && !(_initTask is null))
            {
                callback?.Invoke(new CallbackResult<MinecraftSettings>(false, "already initialized."));
                return;
            }

            Task.Run(() => {
                try
                {
                    var settings = Dratavo.Plugin.App.TwitchMigration.GetMinecraftSettings();
                    callback?.Invoke(new CallbackResult<MinecraftSettings>(true, "") { data = settings });
                }
                catch (Exception ex)
                {
                    callback?.Invoke(new CallbackResult<MinecraftSettings>(false, ex.Message) { exception = ex.ToString() });
                }
            });
        }

        private async Task InitAsync(InitializationSettings settings, Callback callback)
        {
            // Awaited before the lock because await cannot appear inside a lock block.
            if (_migrateWithTwitchTask != null)
                await _migrateWithTwitchTask;

            lock (_sync)
            {
                try
                {
                    // Checked again under the lock because another InitAsync may have finished
                    // while this one waited.
                    if (_initialized)
                    {
                        callback?.Invoke(new CallbackResult(true, ""));
                        return;
                    }

                    _app = _app ?? new Dratavo.Plugin.App.GarreVikWrapper(_delegate);

                    // These receive null sub-objects when settings is null, because the default
                    // object is only created on the next line.
                    Settings.UpdateAddonsSettings(settings?.Addons);
                    Settings.UpdateMinecraftSettings(settings?.Minecraft);

                    settings = AssureSettingsObjectExists(settings);
                    // _initialized is set only if this returns without throwing; otherwise it
                    // stays false and the callback gets "Initialization error" with the full
                    // exception text.
                    _app.Init(settings.Global);
                    _initialized = true;
                    callback?.Invoke(new CallbackResult(true, ""));
                }
                catch (Exception ex)
                {
                    // handle error
                    callback?.Invoke(new CallbackResult(false, "") { error = $"Initialization error", exception = ex.ToString() });
                }
                finally
                {
                    _initTask = null;
                }
            }
        }

        /// <summary>
        /// Returns true straight away once initialized; otherwise waits for any pending InitAsync
        /// and, if that did not succeed, reports "not initialized" in the error field and returns
        /// false.
        /// </summary>
        internal async Task<bool> VerifyInitialization(Callback callback)
        {
            if (_initialized)
                return true;

            if (_initTask != null)
                await _initTask;

            if(!_initialized)
            {
                callback?.Invoke(new CallbackResult(false, "") { error = "not initialized" });
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same as the non-generic overload, but passes "not initialized" as the result
        /// constructor's second argument instead of setting error.
        /// </summary>
        internal async Task<bool> VerifyInitialization<T>(Callback<T> callback)
        {
            if (_initialized)
                return true;

            if (_initTask != null)
                await _initTask;

            if (!_initialized)
            {
                callback?.Invoke(new CallbackResult<T>(false, "not initialized"));
                return false;
            }

            return true;
        }

        private static InitializationSettings AssureSettingsObjectExists(InitializationSettings settings)
        {
            if (settings == null)
                settings = new InitializationSettings();

            return settings;
        }

        /// <summary>
        /// Null after Dispose until InitAsync creates a new app.
        /// </summary>
        internal Dratavo.Plugin.App.GarreVikWrapper App { get { return this._app; } }

        /// <summary>
        /// Disposes the parts, then the app, swallowing any exception; _initialized is reset in
        /// finally so a later Init performs a full initialization again.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _disposableParts?.ForEach(p => p.Dispose());
                _disposableParts?.Clear();
                _app?.Dispose();
                _app = null;
            }
            catch
            {

            }
            finally
            {
                _initialized = false;
            }
        }
    }
}
