/*
 * Verification levels spaced by 100 from ClientSubmitted, rising to Verified at 300.
 */
namespace Dratavo.Friends.Enums
{
    public enum FriendHintVerification
    {
        Unknown = 0,
        ManualEntry = 1,
        ClientSubmitted = 100,
        ClientObserved = 200,
        Verified = 300
    }
}
