/*
 * Tracks a group suggestion; Pending is 0, the unset default.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupSuggestionStatus
    {
        Pending = 0,
        Declined,
        Accepted,
        Invalid
    }
}
