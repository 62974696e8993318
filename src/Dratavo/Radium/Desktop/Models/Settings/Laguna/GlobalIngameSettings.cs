/*
 * Holds the shared in-game overlay and auto-matching flags plus a per-game list, stored as one
 * JSON object.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class GlobalIngameSettings : IngameSettings
    {
        [JsonProperty("games")]
        public SpecificIngameSettings[] Games
        {
            get;
            set;
        }
    }
}
