/*
 * Review states of a project, numbered 1 to 10; a default value of 0 matches no named member.
 */
namespace Dratavo.Domain.Mods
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
