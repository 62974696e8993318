/*
 * Sort orders for group member search; Default is 0, the unset value.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupMemberSearchSortType
    {
        Default = 0,
        Role,
        Username,
        DateJoined,
        DateLastActive
    }
}
