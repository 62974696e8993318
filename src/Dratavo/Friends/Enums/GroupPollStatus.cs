/*
 * Stages of a group poll; Starting is 0, the unset default.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupPollStatus
    {
        Starting = 0,
        Running,
        Ended,
        Inactive
    }
}
