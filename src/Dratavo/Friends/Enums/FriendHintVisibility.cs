/*
 * Says who may see a friend hint; VisibleToFriends is the zero default.
 */
namespace Dratavo.Friends.Enums
{
    public enum FriendHintVisibility
    {
        VisibleToFriends = 0,
        VisibleToEveryone,
        Hidden
    }
}
