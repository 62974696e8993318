/*
 * Mod states with explicit values 3 to 7 and 10; zero names no member.
 */
namespace FenlaLia.Contract.Project
{
    public enum ModStatus
    {
        OutOfDate = 3,

        RecentlyUpdated = 4,

        Normal = 5,

        WorkingCopy = 6,

        Ignored = 7,

        Pending = 10
    }
}
