/*
 * Persists each other user's mute and volume between sessions as an indented JSON file named after
 * their user ID, under a VoiceSettings folder in the signed-in account's profile. Load and Save
 * skip the current user and share a concurrent cache keyed by user ID, where null stands for
 * default settings. A file is therefore read at most once per user until the cache is cleared.
 * Disconnecting from the service clears both the cache and the resolved folder, so the next
 * account resolves its own profile path.
 */
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.IO;
using Dratavo.Logging;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Desktop;
using Dratavo.Radium.Voice;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Collections.Concurrent;

namespace Dratavo.Radium.Voice
{
    /// <summary>
    /// Manages saving/loading all VoiceUser settings to file for use between sessions.
    /// Keys based on user IDs;
    /// Values are JSON body of the user's settings.
    /// </summary>
    public class VoiceUserSettingsManager : BaseSingleton<VoiceUserSettingsManager>
    {
        public VoiceUserSettingsManager()
        {
            this.settingsCache = new ConcurrentDictionary<int, UserSettings>();
            // Subscribes for the singleton's lifetime so a disconnect drops cached state tied to
            // the previous account.
            ServiceProxy.Instance.ServiceDisconnected += new EventHandler<CEventArgs<bool, string>>(this.OnServiceDisconnected);
        }

        public void Load(VoiceUser user)
        {
            if (!user.IsCurrentUser)
            {
                UserSettings userSettings;
                // A cache hit, even a cached null, skips the disk entirely.
                if (!this.settingsCache.TryGetValue(user.UserID, out userSettings))
                {
                    try
                    {
                        string path = this.GetSettingsPath(user.UserID);
                        if (File.Exists(path))
                        {
                            string value = FileEx.ReadAllText(path);
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                userSettings = JsonConvert.DeserializeObject<UserSettings>(value, VoiceUserSettingsManager.JsonSettings);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Read or parse failures are logged and then treated like a missing file.
                        Logger.Error(ex, "Error loading user settings: {0}", (object)null);
                    }
                    // Stores the result even when it is null, so a missing, blank or unreadable
                    // file is not reread on later loads.
                    this.settingsCache[user.UserID] = userSettings;
                }
                // Null falls back to defaults: unmuted at volume 0.5.
                userSettings = userSettings ?? new UserSettings();
                user.IsMuted = userSettings.IsMuted;
                user.Volume = userSettings.Volume;
                // Announces the user's state only when it differs from those defaults.
                if (user.IsMuted || user.Volume != 0.5f)
                {
                    Laguna.Voice.RaiseUserVoiceStateChanged(user);
                }
            }
        }

        public void Save(VoiceUser user)
        {
            if (!user.IsCurrentUser)
            {
                UserSettings userSettings = new UserSettings
                {
                    IsMuted = user.IsMuted,
                    Volume = user.Volume
                };
                try
                {
                    string text = JsonConvert.SerializeObject(userSettings, VoiceUserSettingsManager.JsonSettings);
                    // Default-valued members are omitted, so an unmuted user at volume 0.5
                    // serializes to an empty object and the file is deleted instead of written.
                    if (text == "{}")
                    {
                        userSettings = null;
                        // File.Delete throws when the folder is missing but not when only the file
                        // is, hence the directory check.
                        if (Directory.Exists(this.SettingsDirectory))
                        {
                            File.Delete(this.GetSettingsPath(user.UserID));
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(this.SettingsDirectory);
                        File.WriteAllText(this.GetSettingsPath(user.UserID), text);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error saving user settings: {0}", (object)null);
                }
                // The cache is updated even if writing failed, so later loads in this session
                // return the new values.
                this.settingsCache[user.UserID] = userSettings;
            }
        }

        private string GetSettingsPath(int userID)
        {
            // For example, user 42 maps to 42.vus in the settings folder.
            return Path.Combine(this.SettingsDirectory, userID + ".vus");
        }

        private void OnServiceDisconnected(object sender, CEventArgs<bool, string> e)
        {
            this.settingsCache.Clear();
            this.settingsDirectory = null;
        }

        static VoiceUserSettingsManager()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // Skips default-valued members when writing and fills missing ones from their
            // DefaultValue when reading.
            settings.DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate;
            settings.Formatting = Formatting.Indented;
            VoiceUserSettingsManager.JsonSettings = settings;
        }

        private string SettingsDirectory
        {
            get
            {
                // Resolved lazily from the service's current user ID and kept until the next
                // disconnect.
                return this.settingsDirectory ?? (this.settingsDirectory = Path.Combine(RadiumApp.UserProfilePath(ServiceProxy.Instance.UserID), "VoiceSettings"));
            }
        }

        private readonly ConcurrentDictionary<int, UserSettings> settingsCache;
        private static readonly JsonSerializerSettings JsonSettings;

        private string settingsDirectory;

        private class UserSettings
        {
            public UserSettings()
            {
                // Matches the DefaultValue attribute below, so a fresh object and an omitted JSON
                // member both mean volume 0.5.
                this.Volume = 0.5f;
            }

            public bool IsMuted { get; set; }

            [DefaultValue(0.5f)]
            public float Volume { get; set; }
        }
    }
}
