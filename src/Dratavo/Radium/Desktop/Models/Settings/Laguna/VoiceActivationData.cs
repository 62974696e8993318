/*
 * Two JSON-mapped voice activation options, an auto-adjust flag and a numeric level; a missing key
 * leaves the default false or 0.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class VoiceActivationData
    {
        [JsonProperty("autoAdjust")]
        public bool AutoAdjust
        {
            get;
            set;
        }

        [JsonProperty("activationLevel")]
        public double ActivationLevel
        {
            get;
            set;
        }
    }
}
