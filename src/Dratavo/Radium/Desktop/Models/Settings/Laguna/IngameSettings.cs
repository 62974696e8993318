/*
 * Two JSON-mapped on/off flags that serve as the base of both the global and the per-game in-game
 * settings, so both carry these same keys.
 */
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class IngameSettings : IDesktopAdapterModel
    {
        [JsonProperty("ingameOverlay")]
        public bool IngameOverlay
        {
            get;
            set;
        }

        [JsonProperty("autoMatching")]
        public bool AutoMatching
        {
            get;
            set;
        }
    }
}
