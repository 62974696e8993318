/*
 * Marks a friend hint as normal, the zero default, or deleted.
 */
namespace Dratavo.Friends.Enums
{
    public enum FriendHintStatus
    {
        Normal = 0,
        Deleted
    }
}
