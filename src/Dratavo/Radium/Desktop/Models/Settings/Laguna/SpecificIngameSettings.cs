/*
 * One entry of the global games list: it inherits the overlay and auto-matching flags and adds an
 * id, a name and two further flags.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class SpecificIngameSettings : IngameSettings
    {
        /// <summary>
        /// Declared as long, so ids beyond the int range still deserialize.
        /// </summary>
        [JsonProperty("gameID")]
        public long GameID
        {
            get;
            set;
        }

        [JsonProperty("name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty("supportsAutomatching")]
        public bool SupportsAutomatching
        {
            get;
            set;
        }

        [JsonProperty("supportsOverlay")]
        public bool SupportsOverlay
        {
            get;
            set;
        }
    }
}
