/*
 * Explicit file status codes run from 1 through 19 with no gaps, and an uninitialized value, 0,
 * matches no member; adding a member at 20 leaves every existing integer mapping unchanged.
 */
namespace Dratavo.Domain.Projects.Files
{
    public enum ProjectFileStatus
    {
        Processing = 1,
        ChangesRequired = 2,
        UnderReview = 3,
        Approved = 4,
        Rejected = 5,
        MalwareDetected = 6,
        Deleted = 7,
        Archived = 8,
        Testing = 9,
        Released = 10,
        ReadyForReview = 11,
        Deprecated = 12,
        Baking = 13,
        AwaitingPublishing = 14,
        FailedPublishing = 15,
        DependencyDownloadFailed = 16,
        Custom = 17,
        FileSanitization = 18,
        PendingInstall = 19
    }
}
