/*
 * Permission state, allowed or not, set directly or inherited; Allowed is 0.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupPermissionState
    {
        Allowed = 0,
        AllowedInherited,
        NotAllowed,
        NotAllowedInherited
    }
}
