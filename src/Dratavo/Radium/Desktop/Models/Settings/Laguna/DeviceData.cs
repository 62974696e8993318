using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    /// <summary>
    /// Model for storing an input device's guid and title.
    /// </summary>
    public class DeviceData
    {
        #region Properties (2) 

        /// <summary>
        /// Gets or sets the unique identifier for this device.
        /// </summary>
        [JsonProperty("guid")]
        public string Guid { get; set; }

        /// <summary>
        /// Gets or sets the name of this device.
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        #endregion Properties 
    }
}
