/*
 * None, at 0, is the default value before a contact type is set.
 */
namespace Dratavo.Radium.Voice
{
    public enum CallContactType
    {
        None = 0,
        AdHoc = 1,
        Friend = 2,
        Group = 3,
        Channel = 4
    }
}
