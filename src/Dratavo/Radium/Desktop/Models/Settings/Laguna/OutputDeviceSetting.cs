/*
 * Pairs an output device with an optional volume for JSON storage.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class OutputDeviceSetting
    {
        #region Properties\Public

        private DeviceData _device;
        [JsonPropertyAttribute("device")]
        public DeviceData Device {
            get
            {
                return _device;
            }
            set
            {
                _device = value;
            }
        }
        
        /// <summary>
        /// Nullable so that "no volume stored" (null) stays distinct from an explicit value,
        /// including 0. No range is enforced here.
        /// </summary>
        private float? _volume;
        [JsonPropertyAttribute("volume")]
        public float? Volume {
            get
            {
                return _volume;
            }
            set
            {
                _volume = value;
            }
        }

        #endregion
    }
}
