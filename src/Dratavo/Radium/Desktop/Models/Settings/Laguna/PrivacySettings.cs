/*
 * Holds privacy options: whether game status is shared, plus a nested StreamerModeSettings object,
 * both serialized by Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class PrivacySettings
    {
        #region Properties\Public

        
        private bool _shareGameStatus;
        [JsonPropertyAttribute("shareGameStatus")]
        public bool ShareGameStatus {
            get
            {
                return _shareGameStatus;
            }
            set
            {
                _shareGameStatus = value;
            }
        }
        
        /// <summary>
        /// The nested object is null when the "streamerMode" key is absent, so reading
        /// StreamerMode.Enabled needs a null check first.
        /// </summary>
        private StreamerModeSettings _streamerMode;
        [JsonPropertyAttribute("streamerMode")]
        public StreamerModeSettings StreamerMode {
            get
            {
                return _streamerMode;
            }
            set
            {
                _streamerMode = value;
            }
        }

        #endregion
    }
}
