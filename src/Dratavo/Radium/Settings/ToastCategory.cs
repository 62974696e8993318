/*
 * Toast categories, numbered 0 to 11 explicitly. Other is 8 rather than the last value, so it
 * cannot serve as an upper bound.
 */
namespace Dratavo.Radium.Settings
{
    public enum ToastCategory
    {
        FriendMessage = 0,
        GroupMessage = 1,
        GameStart = 2,
        FriendRequest = 3,
        FriendSuggestion = 4,
        FriendOnline = 5,
        VoiceCallInvite = 6,
        GroupVoiceCallInvite = 7,
        Other = 8,
        StreamerLive = 9,
        PollChanged = 10,
        GiveawayChanged = 11
    }
}
