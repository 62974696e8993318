/*
 * Names kinds of call, numbered from 1 so a zero value matches none.
 */
namespace Dratavo.Friends.Enums
{
    public enum CallType
    {
        AdHoc = 1,
        AutoMatch,
        Friend,
        Group,
        MultiFriend
    }
}
