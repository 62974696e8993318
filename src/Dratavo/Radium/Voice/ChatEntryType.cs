/*
 * Notification, at 0, is the default value for a chat entry.
 */
namespace Dratavo.Radium.Voice
{
    public enum ChatEntryType
    {
        Notification = 0,
        Message = 1
    }
}
