/*
 * Lifecycle states of an attachment, numbered from 1; no member is 0, so a default value matches
 * none.
 */
namespace Dratavo.Domain.Mods
{
    public enum AttachmentStatus
    {
        Normal = 1,
        Deleted = 2,
        Uploading = 3,
        Banned = 4,
        PendingModeration = 5,
    }
}
