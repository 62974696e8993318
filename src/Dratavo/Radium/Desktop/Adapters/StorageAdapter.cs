/*
 * Keeps the settings JSON on disk in step with an in-memory LagunaSettings object and tells the
 * rest of the app when values change. Raw text comes in through Load or Save. Save parses the
 * text, swaps the settings token so holders of the old one see IsValid turn false, applies side
 * effects by comparing old and new settings, caches the text and queues an atomic file write. The
 * cached text in _lastWritten is read before the file, so reads right after a write see the new
 * data before the disk does. SetReleaseType edits one JSON value in that text and reloads it
 * through LoadSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.FullClient;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Blocks.Classes.Settings;
using Dratavo.Radium.Blocks.Mods.Laguna;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;
using Dratavo.Radium.Settings;
using Dratavo.Radium.Utilities;
using Dratavo.Radium.Voice;
using Dratavo.ServiceAuthentication.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Dratavo.Radium.Desktop.Adapters
{
    public class StorageAdapter : IStorageAdapter, IDesktopAdapter
    {
        /// <summary>
        /// Guards only the swap and read of _settingsToken; the other fields are read and written
        /// without it.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Set to true once any settings have been loaded or saved; it is static, so every instance
        /// of the adapter shares it.
        /// </summary>
        private static volatile bool s_hasLoadedInitialSettings;
        /// <summary>
        /// Holds the last JSON text given to Save or built by SetReleaseType; while it is non-null,
        /// Load and the JObject ParseSettings return it instead of reading the file.
        /// </summary>
        private string _lastWritten;
        private LagunaSettings _settings;
        private SettingsToken _settingsToken = new SettingsToken();
        /// <summary>
        /// Becomes true after a successful Load or inside Save; Save refuses to write while it is
        /// false and the file already exists.
        /// </summary>
        private bool _internalWrite;
        /// <summary>
        /// Static, so Load calls from all instances run one at a time.
        /// </summary>
        private static readonly object _loadLock = new object();
        private static readonly object _startupLock = new object();
        /// <summary>
        /// Carries the file writes that Save requests; they run after Save returns.
        /// </summary>
        private readonly QueuedFileOperation writeFileQueue = new QueuedFileOperation();
        public SettingsToken SettingsToken {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get {
                // InvalidateSettings holds this lock while it swaps tokens, so a caller who gets
                // here after a swap receives the new token, and the old one is already invalid.
                lock (_lock)
                {
                    return _settingsToken;
                }
            }
        }
        [AdapterIgnored]
        public event EventHandler InstanceLocationChanged;
        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            LoadSettings();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadSettings()
        {
            // Load returns null both when no file exists and when reading threw; either case
            // leaves _settings and the token untouched.
            var settingsRaw = Load();
            if (settingsRaw == null)
            {
                Logger.Warn("The settings on disk are empty so default settings will be used.");
                return;
            }
            var lagunaSettings = ParseSettings(settingsRaw);
            if (lagunaSettings == null)
            {
                Logger.Warn("Unable to parse settings from raw data, aborting.");
                return;
            }
            // Only this path marks the initial settings as loaded, replaces _settings and issues a
            // new token; unlike Save, it does not call OnSettingsChanged.
            s_hasLoadedInitialSettings = true;
            _settings = lagunaSettings;
            InvalidateSettings();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InvalidateSettings()
        {
            lock (_lock)
            {
                // The new token is stored before the old one is invalidated, all under _lock, so
                // anyone who sees IsValid false and reads SettingsToken again gets a valid token.
                var old = _settingsToken;
                _settingsToken = new SettingsToken();
                old.Invalidate();
            }
        }
        /// <summary>
        /// Filename that stores all settings
        /// </summary>
        public static string Filename {
            // Rebuilt from RadiumApp.DataPath on every access.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Path.Combine(RadiumApp.DataPath, "settings.json"); }
        }
        /// <summary>
        /// Returns true if settings file exists on disk
        /// </summary>
        public bool DoesExist {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return File.Exists(Filename); }
        }
        /// <summary>
        /// Return true if settings has been loaded.
        /// </summary>
        public bool Loaded {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _settings != null; }
        }
        private bool InternalWrite {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _internalWrite; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _internalWrite = value; }
        }
        /// <summary>
        /// Returns raw JSON containing settings
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Load()
        {
            lock (_loadLock)
            {
                try
                {
                    // Cached text wins over the file, because queued writes may not have reached
                    // disk yet; returning it still counts as an internal read for Save.
                    if (_lastWritten != null)
                    {
                        InternalWrite = true;
                        return _lastWritten;
                    }
                    if (!File.Exists(Filename))
                    {
                        return null;
                    }
                    // The flag is set before the read, so it stays true even if the read throws.
                    InternalWrite = true;
                    return FileEx.ReadAllText(Filename);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
                // Reached only after an exception has been logged.
                return null;
            }
        }
        /// <summary>
        /// Walks Settings, then General, then ReleaseType, and returns null as soon as a level is
        /// missing or when the last value is not a JValue, such as an object or array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static JValue GetLastReleaseTypeJToken(JObject json)
        {
            var settings = json["Settings"];
            if (settings == null)
                return null;
            var general = settings["General"];
            if (general == null)
                return null;
            return general["ReleaseType"] as JValue;
        }
        /// <summary>
        /// Returns results of settings parsed from storage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LagunaSettings GetSettings()
        {
            // Returns the shared instance itself; it is null until a load or save has set it.
            return _settings;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSettingsChanged(LagunaSettings oldSettings)
        {
            // The first flag describes the new settings. The shortcut is synced when the new
            // settings have a General section and the old settings either lack one or differ in
            // OpenOnStartup. For example, on the first Save oldSettings is null, so the shortcut
            // is synced to the new value.
            var hadGeneralSettings = _settings != null && _settings.Settings != null && _settings.Settings.General != null;
            var oldOpenOnStartupChanged = oldSettings == null || oldSettings.Settings == null || oldSettings.Settings.General == null || oldSettings.Settings.General.OpenOnStartup != _settings.Settings.General.OpenOnStartup;
            if (hadGeneralSettings && oldOpenOnStartupChanged)
            {
                // The lambda reads _settings when it runs, not when it is created.
                TaskEx.TryRun(() => EnsureOpenOnStartupShortcut(_settings.Settings.General.OpenOnStartup));
            }
            // With no previous settings there is nothing to compare, so the remaining
            // notifications are skipped, including the voice threshold update.
            if (oldSettings == null || oldSettings.Settings == null)
            {
                Logger.Warn("Inital load detected but oldSettings was null");
                return;
            }
            if (oldSettings.Settings.Notifications.ToastPosition != _settings.Settings.Notifications.ToastPosition)
            {
                BaseSettings<GlobalSettings>.Instance.OnToastPositionChanged();
            }
            if (oldSettings.Settings.Notifications.ToastDisplay != _settings.Settings.Notifications.ToastDisplay)
            {
                BaseSettings<GlobalSettings>.Instance.OnToastPositionChanged();
            }
            if (oldSettings.Settings.General.StreamerMode != _settings.Settings.General.StreamerMode)
            {
                BaseSettings<GlobalSettings>.Instance.OnEnableStreamerModeChanged();
            }
            // Compared with the global settings rather than with oldSettings. The global value is
            // rewritten and saved whenever the two disagree, for example a global value of 0
            // against a new ReleaseType that casts to 1.
            if (BaseSettings<GlobalSettings>.Instance.ReleaseType != (int)_settings.Settings.General.ReleaseType)
            {
                BaseSettings<GlobalSettings>.Instance.ReleaseType = (int)_settings.Settings.General.ReleaseType;
                BaseSettings<GlobalSettings>.Instance.Save();
            }
            // Raises InstanceLocationChanged only when MinecraftRoot changed and both sides have a
            // Minecraft section. The handler is copied to a local first, so an unsubscribe between
            // the check and the call cannot null it.
            if (oldSettings.Settings.Minecraft != null && _settings.Settings.Minecraft != null && oldSettings.Settings.Minecraft.MinecraftRoot != _settings.Settings.Minecraft.MinecraftRoot)
            {
                var handler = InstanceLocationChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            if (oldSettings.Settings.Addons != null && oldSettings.Settings.Addons.General != null
                && _settings.Settings.Addons != null && _settings.Settings.Addons.General != null
                && oldSettings.Settings.Addons.General.SimultaneousDownloads != _settings.Settings.Addons.General.SimultaneousDownloads)
            {
                PremiumManager.Instance.UpdatePremiumAddonThreadLimit(_settings.Settings.Addons.General.SimultaneousDownloads);
            }
            // Called after every comparison where old settings existed, whether or not anything
            // changed.
            BaseSingleton<VoiceManager>.Instance.UpdateThreshold();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetOpenOnStartupPath()
        {
            // Builds a path in the current user's Startup folder on each call.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Dratavo GameHub.lnk");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EnsureOpenOnStartupShortcut(bool openOnStartup)
        {
            lock (_startupLock)
            {
                // Captured once, before any deletion; the later File.Exists checks read the disk
                // again.
                bool fileExists = File.Exists(GetOpenOnStartupPath());
                if (!openOnStartup)
                {
                    // Runs whenever startup is turned off, even when no shortcut file exists.
                    Utility.DeleteLegacyStartup();
                }
                Logger.Info("Ensuring startup path. openOnStartup = " + (openOnStartup ? "Y" : "N") + ".");
                // If startup is on and the file exists, or off and the file is absent, the method
                // returns here. If it is off and the file exists, the file is deleted and the
                // method returns at the next check. If it is on and the file is absent, the delete
                // is skipped and the shortcut is created with the --open-on-startup argument.
                if (openOnStartup && fileExists)
                {
                    return;
                }
                if (!openOnStartup && !fileExists)
                {
                    return;
                }
                if (File.Exists(GetOpenOnStartupPath()))
                {
                    Logger.Info("Deleting startup file.");
                    File.Delete(GetOpenOnStartupPath());
                }
                if (!openOnStartup)
                {
                    return;
                }
                if (!File.Exists(GetOpenOnStartupPath()))
                {
                    Logger.Info("Creating startup file.");
                    FileUtility.CreateShortcut("Dratavo GameHub", GetOpenOnStartupPath(), "--open-on-startup");
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save(string data)
        {
            // Unless this instance has loaded or saved first, an existing file is left as it is
            // and data is dropped, with no parse, notification or cache update.
            if (!InternalWrite && File.Exists(Filename))
            {
                Logger.Warn("External Write detected. Writing current settings over the top of the new file");
                return;
            }
            // The file written below is our own, so a later save is not taken as an outside edit.
            InternalWrite = true;
            var oldSettings = _settings;
            try
            {
                s_hasLoadedInitialSettings = true;
                // ParseSettings returns an object even from malformed text, with members it could
                // not parse left at their defaults, so this path replaces _settings and issues a
                // new token.
                _settings = ParseSettings(data);
                InvalidateSettings();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error parsing LagunaSettings.");
            }
            // Kept in its own try so that a failure while applying side effects still lets the
            // text be cached and written below.
            try
            {
                OnSettingsChanged(oldSettings);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error applying settings changes.");
            }
            // Cached before the write is queued, so Load and SetReleaseType see this text at once.
            _lastWritten = data;
            writeFileQueue.Enqueue(delegate { FileEx.AtomicWriteAllText(Filename, data); });
        }
        /// <summary>
        /// Never returns null. Serializer errors are collected and marked handled, and other
        /// exceptions are logged, so the caller gets whatever members were populated around the
        /// failures.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static LagunaSettings ParseSettings(string data)
        {
            var settings = new LagunaSettings();
            try
            {
                var errors = new List<string>();
                try
                {
                    // With Replace, nested objects from the JSON replace the ones LagunaSettings
                    // creates instead of being filled in place.
                    JsonConvert.PopulateObject(data, settings, new JsonSerializerSettings
                    {
                        ObjectCreationHandling = ObjectCreationHandling.Replace,
                        Error = delegate(object s, Newtonsoft.Json.Serialization.ErrorEventArgs e)
                        {
                            errors.Add(e.ErrorContext.Error.Message);
                            e.ErrorContext.Handled = true;
                        }
                    });
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "ParseSettings error", data);
                }
                if (errors.Count > 0)
                {
                    Logger.Error("Errors occurred while parsing LagunaSettings with partial data recovery.", errors);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error parsing settings.");
            }
            return settings;
        }
        /// <summary>
        /// Load name release type from JSON file, write new release type to it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetReleaseType(ReleaseType type)
        {
            // The file must exist even when _lastWritten holds newer text, which ParseSettings
            // then uses.
            if (!File.Exists(Filename))
            {
                Logger.Warn("File not found while setting release type.");
                return;
            }
            var settings = ParseSettings();
            if (settings == null)
            {
                Logger.Warn("Settings file failed to be parsed while setting release type.");
                return;
            }
            // A missing Settings or General object is added, and so is a missing ReleaseType as a
            // null value, so the Replace below always has a target.
            var json = settings["Settings"] as JObject;
            if (json == null)
            {
                json = new JObject();
                settings.Add("Settings", json);
            }
            var genSettings = json["General"] as JObject;
            if (genSettings == null)
            {
                genSettings = new JObject();
                json.Add("General", genSettings);
            }
            var releaseTypeValue = genSettings["ReleaseType"] as JValue;
            if (releaseTypeValue == null)
            {
                releaseTypeValue = JValue.CreateNull();
                genSettings.Add("ReleaseType", releaseTypeValue);
            }
            // Replace swaps the token inside the General object, which leaves releaseTypeValue
            // itself detached.
            releaseTypeValue.Replace(new JValue(type));
            // Only SaveSettings is guarded here; errors while building the path above propagate to
            // the caller.
            try
            {
                SaveSettings(settings);
            }
            catch (Exception ex)
            {
                Dratavo.Logging.Logger.Error("Error processing JSON object.", ex);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private JObject ParseSettings()
        {
            try
            {
                // Prefers the cached text; with no cache and no file the read throws, which is
                // logged and gives null.
                var json = _lastWritten ?? FileEx.ReadAllText(Filename);
                JObject settings = JObject.Parse(json);
                return settings;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveSettings(JObject jObject)
        {
            // The text is serialized with indentation and cached before the background write, so
            // the LoadSettings call below parses it rather than the older file.
            var json = JsonConvert.SerializeObject(jObject, Formatting.Indented);
            _lastWritten = json;
            TaskEx.TryRun(delegate { FileEx.AtomicWriteAllText(Filename, json); });
            // LoadSettings goes through Load, which returns _lastWritten. The new release type
            // therefore reaches _settings and a fresh token is issued, without OnSettingsChanged
            // running.
            LoadSettings();
        }
    }
}
