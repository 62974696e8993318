/*
 * Lists linked account kinds; Dratavo is 0, so an unset value reads as Dratavo.
 */
namespace Dratavo.Friends.Enums
{
    public enum AccountType
    {
        Dratavo = 0,
        Twitch,
        YouTube,
        WorldOfWarcraft
    }
}
