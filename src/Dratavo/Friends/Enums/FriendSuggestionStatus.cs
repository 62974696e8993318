/*
 * Tracks a friend suggestion; Pending is 0, so an unset value reads pending.
 */
namespace Dratavo.Friends.Enums
{
    public enum FriendSuggestionStatus
    {
        Pending = 0,
        Declined,
        Accepted
    }
}
