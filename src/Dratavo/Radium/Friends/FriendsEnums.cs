/*
 * Defines friend list groups, connection status, friendship state and voice invitation
 * notification type. Only FriendGroups sets explicit values, 0 to 3. The others number from zero
 * in order, so FriendsConnectionStatus defaults to Disconnected and FriendshipState defaults to
 * None.
 */
namespace Dratavo.Radium.Friends
{
    // Enums.
    // ==========================================================

    public enum FriendGroups
    {
        Friends = 0,
        Favorites = 1,
        Offline = 2,
        SameGame = 3
    }

    // ----------------------------------------------------------

    public enum FriendsConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected
    }

    // ----------------------------------------------------------

    public enum FriendshipState
    {
        None,
        Self,
        AwaitingMe,
        AwaitingThem,
        Confirmed,
        Suggestion
    }

    // ----------------------------------------------------------

    public enum VoiceInvitationNotificationType
    {
        Invited,
        Declined,
    }

    // ==========================================================
}
