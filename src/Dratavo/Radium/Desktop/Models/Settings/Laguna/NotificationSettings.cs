/*
 * Plain property bag for global notification options: whether toasts show, where and on which
 * monitor they appear, sound toggles, in-game suppression, and an array of per-category
 * NotificationPreferenceSetting entries. Each flag is stored independently, and nothing here
 * decides how they combine.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class NotificationSettings
    {
        #region Properties\Public

        
        /// <summary>
        /// Kept separate from ToastNotifications, so toasts can be enabled overall yet hidden
        /// during play.
        /// </summary>
        private bool _hideToastsWhileInGame;
        [JsonPropertyAttribute("hideToastsWhileInGame")]
        public bool HideToastsWhileInGame {
            get
            {
                return _hideToastsWhileInGame;
            }
            set
            {
                _hideToastsWhileInGame = value;
            }
        }
        
        /// <summary>
        /// Independent of NotificationSounds; this class applies neither flag.
        /// </summary>
        private bool _muteNotificationSoundsWhileInGame;
        [JsonPropertyAttribute("muteNotificationSoundsWhileInGame")]
        public bool MuteNotificationSoundsWhileInGame {
            get
            {
                return _muteNotificationSoundsWhileInGame;
            }
            set
            {
                _muteNotificationSoundsWhileInGame = value;
            }
        }
        
        private bool _notificationSounds;
        [JsonPropertyAttribute("notificationSounds")]
        public bool NotificationSounds {
            get
            {
                return _notificationSounds;
            }
            set
            {
                _notificationSounds = value;
            }
        }
        
        /// <summary>
        /// Null when the key is absent, so callers must check before iterating. Entry order follows
        /// the JSON array order.
        /// </summary>
        private NotificationPreferenceSetting[] _preferences;
        [JsonPropertyAttribute("preferences")]
        public NotificationPreferenceSetting[] Preferences {
            get
            {
                return _preferences;
            }
            set
            {
                _preferences = value;
            }
        }
        
        /// <summary>
        /// A missing key leaves false, which turns toasts off.
        /// </summary>
        private bool _toastNotifications;
        [JsonPropertyAttribute("toastNotifications")]
        public bool ToastNotifications {
            get
            {
                return _toastNotifications;
            }
            set
            {
                _toastNotifications = value;
            }
        }
        
        private ToastPosition _toastPosition;
        [JsonPropertyAttribute("toastPosition")]
        public ToastPosition ToastPosition {
            get
            {
                return _toastPosition;
            }
            set
            {
                _toastPosition = value;
            }
        }
        
        /// <summary>
        /// A reference to the chosen monitor; it stays null when the key is absent.
        /// </summary>
        private DisplayMonitor _toastDisplay;
        [JsonPropertyAttribute("toastDisplay")]
        public DisplayMonitor ToastDisplay {
            get
            {
                return _toastDisplay;
            }
            set
            {
                _toastDisplay = value;
            }
        }

        #endregion
    }
}
