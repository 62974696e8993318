using Dratavo.Logging;
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    /// <summary>
    /// A model representing a display monitor.
    /// </summary>
    public class DisplayMonitor
    {
        #region Properties (1) 

        /// <summary>
        /// Gets or sets the name of the monitor.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        #endregion Properties 
    }
}
