/*
 * Explicit codes 1 to 5; an uninitialized value, 0, matches no member.
 */
namespace Dratavo.Domain.Projects
{
    public enum AttachmentStatus
    {
        Normal = 1,
        Deleted = 2,
        Uploading = 3,
        Banned = 4,
        PendingModeration = 5
    }
}
