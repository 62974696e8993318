/*
 * Notification settings with explicit values; Enabled is 0, the unset default.
 */
namespace Dratavo.Friends.Enums
{
    public enum NotificationPreference
    {
        Enabled = 0,
        Disabled = 1,
        Filtered = 2
    }
}
