/*
 * Identifies which part of a toast was used: the close control, the body, or one of three buttons.
 */
namespace Dratavo.Radium.Desktop.Models.Toasts
{
    public enum ToastButton
    {
        Close,
        Body,
        Primary,
        Secondary,
        Tertiary,
    }
}
