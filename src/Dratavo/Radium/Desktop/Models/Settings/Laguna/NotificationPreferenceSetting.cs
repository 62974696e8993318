/*
 * Describes one notification preference entry: a title, a ToastCategory, a
 * NotificationPreferenceValue and a sound flag, each stored by Newtonsoft.Json under its camelCase
 * key.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class NotificationPreferenceSetting
    {
        #region Properties\Public

        
        private string _title;
        [JsonPropertyAttribute("title")]
        public string Title {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }
        
        /// <summary>
        /// Nothing in this class stops two entries in one preferences array from sharing a
        /// category.
        /// </summary>
        private ToastCategory _category;
        [JsonPropertyAttribute("category")]
        public ToastCategory Category {
            get
            {
                return _category;
            }
            set
            {
                _category = value;
            }
        }
        
        private NotificationPreferenceValue _value;
        [JsonPropertyAttribute("value")]
        public NotificationPreferenceValue Value {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
        
        /// <summary>
        /// A missing key deserializes to false, so sound stays off for this entry unless it was
        /// stored as true.
        /// </summary>
        private bool _shouldPlaySound;
        [JsonPropertyAttribute("shouldPlaySound")]
        public bool ShouldPlaySound {
            get
            {
                return _shouldPlaySound;
            }
            set
            {
                _shouldPlaySound = value;
            }
        }

        #endregion
    }
}
