/*
 * Sets who may send friend requests; Anyone is the zero default.
 */
namespace Dratavo.Friends.Enums
{
    public enum FriendRequestPrivacy
    {
        Anyone = 0,
        FriendsOfFriends,
        NoOne
    }
}
