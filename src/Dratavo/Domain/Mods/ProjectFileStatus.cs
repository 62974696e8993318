/*
 * Moderation and publishing states of a project file, numbered 1 to 15. No member is 0, so a
 * default value matches no named state.
 */
namespace Dratavo.Domain.Mods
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
        FailedPublishing = 15
    }
}
