/*
 * Names why a friend was suggested; MutualFriend is the zero default.
 */
namespace Dratavo.Friends.Enums
{
    public enum FriendSuggestionType
    {
        MutualFriend = 0,
        GameFriend,
        PlatformFriend
    }
}
