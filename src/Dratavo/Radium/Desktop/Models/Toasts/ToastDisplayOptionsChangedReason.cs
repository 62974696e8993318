/*
 * Distinguishes the initial load of toast display options (0) from a later refresh (1).
 */
namespace Dratavo.Radium.Desktop.Models.Toasts
{
    public enum ToastDisplayOptionsChangedReason
    {
        Initialized,
        Refresh
    }
}
