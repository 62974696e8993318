using Newtonsoft.Json;
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.DesktopService.Features.Mods.Events
{
    /// <summary>   Event arguments for when the IsBusy state of the AddonSyncManager changes. </summary>
    public class AddonSyncManagerIsBusyChangedEventArgs: DesktopPubSubArgs
    {
        /// <summary>   Returns true if the AddonSyncManager is busy. </summary>

        [JsonProperty(PropertyName = "isBusy")]
        public bool IsBusy { get; set; }
    }
}
