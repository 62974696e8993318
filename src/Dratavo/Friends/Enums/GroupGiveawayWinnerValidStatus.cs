/*
 * Why a giveaway winner is or is not valid; Unknown is 0.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupGiveawayWinnerValidStatus
    {
        Unknown = 0,
        Valid,
        MissingRole,
        Offline,
        FakeRoll,
        NoMembership
    }
}
