/*
 * Gives the answer to a call; Accepted is 0, the value an unset field takes.
 */
namespace Dratavo.Friends.Enums
{
    public enum CallResponseReason
    {
        Accepted = 0,
        Declined
    }
}
