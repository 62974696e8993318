/*
 * Outcome of one giveaway roll; Pending is 0 until set otherwise.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupGiveawayRollStatus
    {
        Pending = 0,
        Invalid,
        Claimed,
        ClaimExpired,
        Fake
    }
}
