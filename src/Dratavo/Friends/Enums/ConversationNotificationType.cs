/*
 * Says how a conversation entry changed; Normal is 0, the unset default.
 */
namespace Dratavo.Friends.Enums
{
    public enum ConversationNotificationType
    {
        Normal = 0,
        Edited,
        Liked,
        Deleted
    }
}
