/*
 * Marks a group as normal, the zero default, or deleted.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupStatus
    {
        Normal = 0,
        Deleted
    }
}
