/*
 * Push-to-talk options read from and written to JSON; four of the properties have fixed JSON keys,
 * while the key binding has none.
 */
using Dratavo.Radium.Voice;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class PushToTalkData
    {
        [JsonProperty("enabled")]
        public bool Enabled
        {
            get;
            set;
        }

        [JsonProperty("toggleable")]
        public bool Toggleable
        {
            get;
            set;
        }

        [JsonProperty("toggleKey")]
        public string ToggleKey
        {
            get;
            set;
        }

        [JsonProperty("deactivationDelay")]
        public int DeactivationDelay
        {
            get;
            set;
        }

        /// <summary>
        /// Carries no JsonProperty attribute, so its JSON name is not fixed here and follows the
        /// serializer's default handling.
        /// </summary>
        public KeyBinding Binding
        {
            get;
            set;
        }
    }
}
