/*
 * Which push notifications to send; All is the zero default.
 */
namespace Dratavo.Friends.Enums
{
    public enum PushNotificationPreference
    {
        All = 0,
        Favorites = 1,
        None = 2
    }
}
