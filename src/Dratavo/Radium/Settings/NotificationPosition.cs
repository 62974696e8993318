/*
 * Notification corners; explicit values 0 to 3 keep stored numbers stable.
 */
namespace Dratavo.Radium.Settings
{
    public enum NotificationPosition
    {
        BottomRight = 0,
        BottomLeft = 1,
        TopRight = 2,
        TopLeft = 3
    }
}
