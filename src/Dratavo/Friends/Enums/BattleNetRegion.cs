/*
 * Names Battle.net regions numbered from US as 1, so a zero value names none.
 */
namespace Dratavo.Friends.Enums
{
    public enum BattleNetRegion
    {
        US = 1,
        EU,
        KR,
        TW,
        CN
    }
}
