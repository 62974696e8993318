/*
 * Two streamer-mode flags, whether it is on and whether sounds play, serialized as "enabled" and
 * "sounds".
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class StreamerModeSettings
    {
        #region Properties\Public

        
        private bool _enabled;
        [JsonPropertyAttribute("enabled")]
        public bool Enabled {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }
        
        /// <summary>
        /// Stored independently of Enabled; nothing here requires Enabled to be true for this flag
        /// to matter.
        /// </summary>
        private bool _sounds;
        [JsonPropertyAttribute("sounds")]
        public bool Sounds {
            get
            {
                return _sounds;
            }
            set
            {
                _sounds = value;
            }
        }

        #endregion
    }
}
