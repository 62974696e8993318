/*
 * Whether a session controls window is shown and where it sits; the position fields are nullable,
 * so an unset position stays distinct from zero.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class SessionControlsWindowData
    {
        [JsonProperty("enabled")]
        public bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// Null when the JSON holds null or leaves the key out.
        /// </summary>
        [JsonProperty("positionX")]
        public double? PositionX
        {
            get;
            set;
        }

        [JsonProperty("positionY")]
        public double? PositionY
        {
            get;
            set;
        }
    }
}
