/*
 * This JSON request carries only the target game instance id, under gameInstanceGuid.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
    public class AddonSyncApplySnapshotRequest
    {
        [JsonProperty("gameInstanceGuid")]
        public string GameInstanceGuid { get; set; }
    }
}
