using Newtonsoft.Json;
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.DesktopService.Features.Mods.Settings
{
    /// <summary>   Model the represents all of the addon settings. </summary>
    public class AddonSettings : IDesktopServiceModel
    {
        /// <summary>   Gets or sets a value indicating whether compact addon mode is enabled. </summary>
        ///
        /// <value> True if compact addon mode, false if not. </value>

        [JsonProperty(PropertyName = "compactAddonMode", NullValueHandling = NullValueHandling.Ignore)]
        public bool CompactAddonMode { get; set; }

        /// <summary>
        /// Gets or sets the update frequency for the addon repository - in minutes.
        /// </summary>
        /// <value>
        /// The update frequency, in minutes.
        /// </value>
        [JsonProperty(PropertyName = "updateFrequency", NullValueHandling = NullValueHandling.Ignore)]
        public int UpdateFrequency { get; set; }

        /// <summary>   Gets or sets the number of simultaneous downloads. </summary>
        ///
        /// <value> The simultaneous downloads. </value>

        [JsonProperty(PropertyName = "simultaneousDownloads", NullValueHandling = NullValueHandling.Ignore)]
        public int SimultaneousDownloads { get; set; }

        /// <summary>   Gets or sets the size of the backup. </summary>
        ///
        /// <value> The size of the backup. </value>

        [JsonProperty(PropertyName = "backupSpace", NullValueHandling = NullValueHandling.Ignore)]
        public int BackupSpace { get; set; }

        /// <summary>   Gets or sets a value indicating whether the addons window should open upon app launch. </summary>
        ///
        /// <value> True if the addons window should open upon app launch, false if not. </value>

        [JsonProperty(PropertyName = "openAtLaunch", NullValueHandling = NullValueHandling.Ignore)]
        public bool OpenAtLaunch { get; set; }
    }
}
