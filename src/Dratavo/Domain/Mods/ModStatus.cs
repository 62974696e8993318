/*
 * Install status of a mod; NotInstalled implicitly takes the value 11, right after Pending = 10.
 */
namespace Dratavo.Domain.Mods
{
    public enum ModStatus
    {
        OutOfDate = 3,
        RecentlyUpdated = 4,
        Normal = 5,
        WorkingCopy = 6,
        Ignored = 7,
        Pending = 10,
        NotInstalled
    }
}
