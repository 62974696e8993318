using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    /// <summary>
    /// Model holding properties representing a friends sync setting object.
    /// </summary>
    public class FriendSyncSettings
    {
        /// <summary>
        /// Gets or sets the value indicating if friends sync is enabled.
        /// </summary>
        /// <value>Enabled</value>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
    }
}
