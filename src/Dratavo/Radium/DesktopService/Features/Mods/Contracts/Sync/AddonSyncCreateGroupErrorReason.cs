/*
 * Reasons creating a sync group can fail; Unknown is the zero default.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts.Sync
{
    public enum AddonSyncCreateGroupErrorReason
    {
        Unknown,
        GroupAlreadyExists
    }
}
