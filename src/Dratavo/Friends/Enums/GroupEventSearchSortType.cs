/*
 * Sort orders for group event search; Timestamp is the zero default.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupEventSearchSortType
    {
        Timestamp = 0,
        InitiatingUsername,
        Category,
        EventType
    }
}
