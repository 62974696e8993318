/*
 * Close behaviour choices; explicit values 0 to 2 keep stored numbers stable.
 */
namespace Dratavo.Radium.Settings
{
    public enum CloseOption
    {
        Taskbar = 0,
        NotificationArea = 1,
        Exit = 2
    }
}
