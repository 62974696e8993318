/*
 * Explicit status codes from 3 to 11 with gaps; 0 matches no member.
 */
namespace Dratavo.Domain.Projects
{
    public enum ModStatus
    {
        OutOfDate = 3,
        RecentlyUpdated = 4,
        Normal = 5,
        WorkingCopy = 6,
        Ignored = 7,
        Pending = 10,
        NotInstalled = 11,
    }
}
