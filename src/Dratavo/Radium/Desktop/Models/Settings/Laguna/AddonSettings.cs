using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    /// <summary>
    /// Model exposing settings portaining to the addon manager.
    /// </summary>
    public class AddonSettings : IDesktopAdapterModel
    {
        #region Properties (1) 

        /// <summary>
        /// Gets or sets the general settings object.
        /// </summary>
        /// <value>The general settings object.</value>
        [JsonProperty("general")]
        public GeneralAddonSettings General { get; set; }

        #endregion Properties 
    }
}
