/*
 * Stages of a group giveaway; Active is 0, the unset default.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupGiveawayStatus
    {
        Active = 0,
        Rolling,
        WaitingForClaim,
        Claimed,
        Ended,
        Inactive
    }
}
