/*
 * Sort orders for group search; Default is 0, the unset value.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupSearchSortType
    {
        Default = 0,
        Title,
        MemberCount,
        DateStreaming,
        DateFeatured
    }
}
