/*
 * Marks a conversation entry as a message, the zero default, or a notification.
 */
namespace Dratavo.Friends.Enums
{
    public enum ConversationEntryType
    {
        Message = 0,
        Notification
    }
}
