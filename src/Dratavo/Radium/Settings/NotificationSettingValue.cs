/*
 * Three-level notification setting; explicit values 0 to 2 fix the stored form.
 */
namespace Dratavo.Radium.Settings
{
    public enum NotificationSettingValue
    {
        Enable = 0,
        Favorites = 1,
        Disable = 2
    }
}
