/*
 * Explicit project status codes 1 through 10; 0, the default value, matches no member.
 */
namespace Dratavo.Domain.Projects
{
    public enum ProjectStatus
    {
        New = 1,
        ChangesRequired = 2,
        UnderSoftReview = 3,
        Approved = 4,
        Rejected = 5,
        ChangesMade = 6,
        Inactive = 7,
        Abandoned = 8,
        Deleted = 9,
        UnderReview = 10
    }
}
