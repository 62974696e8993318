/*
 * Kinds of group poll change; Started is the zero default.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupPollChangeType
    {
        Started = 0,
        Ended,
        VotesUpdated,
        Deactivated
    }
}
