/*
 * This is the response for creating a sync group. It starts out successful through the base
 * constructor and adds an errorReason field.
 */
using Dratavo.Radium.DesktopService.Features.Mods.Contracts.Sync;
using Newtonsoft.Json;

namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
    public class AddonSyncCreateGroupResponse : CommonAddonResponse
    {
        public AddonSyncCreateGroupResponse() : base(success: true)
        {
        }

        [JsonProperty("errorReason")]
        public AddonSyncCreateGroupErrorReason ErrorReason { get; set; }
    }
}
