/*
 * Names the host environment; Unknown is 0, so an unset value reads unknown.
 */
namespace Dratavo.Friends.Enums
{
    public enum HostEnvironment
    {
        Unknown = 0,
        Debug,
        Staging,
        Beta,
        Release
    }
}
