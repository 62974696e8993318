/*
 * Sort orders for a group's banned users; Username is the zero default.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupBannedUserSortType
    {
        Username = 0,
        Date,
        Reason,
        Requestor
    }
}
