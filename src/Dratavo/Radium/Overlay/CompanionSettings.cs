/*
 * Holds the companion's persisted settings as one shared settings object: account fields, window
 * toggles, a driver-check time and a per-game map of GameOverlaySetting keyed by game id. Each
 * setter goes through SetField with the names of the properties to report. Derived properties,
 * which JsonIgnore keeps out of the saved JSON, are named alongside the values they depend on. The
 * overlay install state is cached in a nullable field that InstallOverlay clears before reading it
 * again. AddGameOverlaySetting updates the map, raises change notifications and saves.
 */
using System;
using System.Collections.Generic;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Settings;
using Dratavo.Common.Tasking;
using Dratavo.Radium.Overlay;
using Dratavo.Radium.Settings;
using Dratavo.Logging;
using Newtonsoft.Json;
using Dratavo.Radium.Games;
using System.Collections.Concurrent;
using Dratavo.Addons.Common;
using Dratavo.AddOns;
using Dratavo.Common.Localizations.Models;
using Dratavo.Radium.Controls;
using Dratavo.Radium.Controls.ToastWindow;
using Dratavo.Radium.Localizations.Models;
using Dratavo.Radium.Notifications;

namespace Dratavo.Radium.Overlay
{
    [MirroredSingleton]
    public class CompanionSettings : BaseSettings<CompanionSettings>
    {
        private string _summonerName;
        private string _region;
        private bool _autoDetect;
        private bool _infoVerified;
        private bool _showGameCrashWindow;
        private bool _showMissingComponentWindow;
        private bool _enableWebDebugger;
        private DateTime _nextDriverCheck;
        /// <summary>
        /// Cached install state; null means not yet read, and the OverlayIsInstalled getter fills
        /// it on first access.
        /// </summary>
        private bool? _overlayIsInstalled = null;

        /// <summary>
        /// Keyed by GameID; ConcurrentDictionary lets several threads add and read entries without
        /// outside locking.
        /// </summary>
        private ConcurrentDictionary<int, GameOverlaySetting> _gameOverlaySettings;

        public string SummonerName
        {
            get
            {
                return _summonerName;
            }
            set
            {
                SetField(ref _summonerName, value, "SummonerName");
            }
        }

        public string Region
        {
            get
            {
                return _region;
            }
            set
            {
                SetField(ref _region, value, "Region");
            }
        }

        public bool AutoDetect
        {
            get
            {
                return _autoDetect;
            }
            set
            {
                SetField(ref _autoDetect, value, "AutoDetect");
            }
        }

        public bool InfoVerified
        {
            get
            {
                return _infoVerified;
            }
            set
            {
                SetField(ref _infoVerified, value, "InfoVerified");
            }
        }

        public bool ShowGameCrashWindow
        {
            get
            {
                return _showGameCrashWindow;
            }
            set
            {
                SetField(ref _showGameCrashWindow, value, "ShowGameCrashWindow");
            }
        }

        public bool ShowMissingComponentWindow
        {
            get
            {
                return _showMissingComponentWindow;
            }
            set
            {
                SetField(ref _showMissingComponentWindow, value, "ShowMissingComponentWindow");
            }
        }

        public bool EnableWebDebugger
        {
            get
            {
                return _enableWebDebugger;
            }
            set
            {
                SetField(ref _enableWebDebugger, value, "EnableWebDebugger");
            }
        }

        public DateTime NextDriverCheck
        {
            get { return _nextDriverCheck; }
            set { SetField(ref _nextDriverCheck, value, "NextDriverCheck"); }
        }

        /// <summary>
        /// Derived from the map and left out of the JSON; it reads Count directly, so
        /// GameOverlaySettings must be assigned before this is read.
        /// </summary>
        [JsonIgnore]
        public bool HasGameOverlaySettings
        {
            get
            {
                return GameOverlaySettings.Count > 0;
            }
        }

        [MirroredProperty]
        [JsonIgnore]
        public bool OverlayIsInstalled
        {
            get
            {
                // An unset cache resolves to true, and that value stays until InstallOverlay
                // clears the field.
                if (_overlayIsInstalled == null)
                    _overlayIsInstalled = true;
                return _overlayIsInstalled.Value;
            }
        }

        [MirroredMethod]
        public bool InstallOverlay()
        {
            // Clearing the cache makes the next read evaluate the flag again; ForceInstallOverlay
            // runs only when that read yields false, and otherwise the freshly read value is
            // returned.
            _overlayIsInstalled = null;
            if (!OverlayIsInstalled)
            {
                return ForceInstallOverlay();
            }
            return OverlayIsInstalled;
        }

        [MirroredMethod]
        public bool ForceInstallOverlay()
        {
            // Reads OverlayIsInstalled, so an unset cache is filled before the value is logged and
            // returned.
            bool didInstall = OverlayIsInstalled;
            Logger.Info("InstallOverlay, result: " + didInstall.ToString());
            return didInstall;
        }

        /// <summary>
        /// Settings per game id
        /// </summary>
        [MirroredProperty]
        public ConcurrentDictionary<int, GameOverlaySetting> GameOverlaySettings
        {
            get
            {
                return _gameOverlaySettings;
            }
            set
            {
                // Replacing the whole map also names HasGameOverlaySettings, because its
                // count-based value changes with the map.
                SetField(ref _gameOverlaySettings, value, new string[] { "GameOverlaySettings", "HasGameOverlaySettings" });
            }
        }

        public void AddGameOverlaySetting(GameOverlaySetting setting)
        {
            // TryAdd keeps an existing entry with the same GameID, so a duplicate id leaves the
            // stored setting unchanged, yet the notifications and the save below still run.
            GameOverlaySettings.TryAdd(setting.GameID, setting);
            OnPropertyChanged("HasGameOverlaySettings");
            OnPropertyChanged("GameOverlaySettings");
            // Saves through the static Instance, not through this reference.
            Instance.Save();
        }

        public void MarkDirty()
        {
            // By the common property-change convention, an empty name means every property
            // changed, so bound views read all values again.
            OnPropertyChanged(string.Empty);
        }
    }
}
