/*
 * This is the join-group response. It passes true to the base and then sets Success from the
 * argument, which defaults to true.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
    public class AddonSyncJoinGroupResponse : CommonAddonResponse
    {
        public AddonSyncJoinGroupResponse(bool success = true) : base(success: true)
        {
            this.Success = success;
        }
    }
}
