/*
 * Action on synced members after a grace period; None is 0.
 */
namespace Dratavo.Friends.Enums
{
    public enum SyncedMemberGracePeriodAction
    {
        None = 0,
        RemoveRoles = 1,
        RemoveMember = 2
    }
}
