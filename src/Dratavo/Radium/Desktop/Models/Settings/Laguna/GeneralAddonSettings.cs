using System;
using Dratavo.Common.Base;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Networking;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    /// <summary>
    /// Model setting properties pertaining to the addon manager
    /// </summary>
    public class GeneralAddonSettings : IDesktopAdapterModel
    {
        #region Properties (7) 
        
        /// <summary>
        /// Gets or sets the value indicating if compact mode is enabled in
        /// the Addon Manager.
        /// </summary>
        [JsonProperty("compactAddonMode")]
        public bool CompactAddonMode { get; set; }

        /// <summary>
        /// Gets or sets the frequency of addon update checks in milliseconds.
        /// </summary>
        [JsonProperty("updateFrequency")]
        public int UpdateFrequency { get; set; }

        /// <summary>
        /// Gets or sets the number of simultaneous downloads allowed by the 
        /// client.
        /// </summary>
        [JsonProperty("simultaneousDownloads")]
        private int simultaneousDownloads;

        /// <summary>
        /// Gets the simultaneous downloads no matter tier.
        /// We need the private var for deserializing
        /// </summary>
        [JsonIgnore]
        public int SimultaneousDownloads
        {
            // The cap applies only on read and checks premium status on every call, so the result
            // can change between reads. For example, with 4 stored, a non-premium user reads 1 and
            // a premium user reads 4.
            get
            {
                //restrict non premium users to 1 simultaneous downloads
                return !BaseSingleton<ServiceProxy>.Instance.IsPremium ? 1 : simultaneousDownloads;
            }
            // The setter does not clamp the value. Zero or negative values are stored as given,
            // and premium reads return them unchanged.
            set
            {
                // Only this field is serialized, because the property is ignored by JSON. The
                // saved file therefore keeps the chosen count rather than the capped 1.
                simultaneousDownloads = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of Megabytes to use for addon profile 
        /// backups (before being forcefully removed).
        /// </summary>
        [JsonProperty("backupSpace")]
        public int BackupSpace { get; set; }

        /// <summary>
        /// Gets or sets the indicator to indicate whether the addon manager 
        /// should be shown at client launch.
        /// </summary>
        [JsonProperty("openAtLaunch")]
        public bool OpenAtLaunch { get; set; }

        /// <summary>
        /// Gets or sets the indication of whether wowdb syncing is enabled.
        /// </summary>
        [JsonProperty("wowDBSyncEnabled")]
        public bool WowDBSyncEnabled { get; set; }

        /// <summary>
        /// Gets or sets the identifier for the wowdb sync to prevent
        /// utilization of another anchor for syncing.
        /// </summary>
        [JsonProperty("wowDBSyncFingerprint")]
        public long WowDBSyncFingerprint { get; set; }

        /// <summary>
        /// Gets or sets the timestamp for the most recent wowdb sync.
        /// </summary>
        [JsonProperty("wowDBSyncTimestamp")]
        public DateTime? WowDBSyncTimestamp { get; set; }

        #endregion Properties 
    }
}
