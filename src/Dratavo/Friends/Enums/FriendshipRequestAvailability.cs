/*
 * Says whether a friend request can be made; Allowed is the zero default.
 */
namespace Dratavo.Friends.Enums
{
    public enum FriendshipRequestAvailability
    {
        Allowed = 0,
        NotAllowed,
        NoMutualFriends
    }
}
