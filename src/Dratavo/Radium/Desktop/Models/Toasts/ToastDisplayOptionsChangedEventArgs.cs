/*
 * Event arguments carrying a change reason, the array of toast display options and one option
 * marked as the primary display.
 */
namespace Dratavo.Radium.Desktop.Models.Toasts
{
    public class ToastDisplayOptionsChangedEventArgs : System.EventArgs, Framework.IDesktopAdapterModel
    {
        public ToastDisplayOptionsChangedReason Reason { get; set; }
        public ToastDisplayOption[] ToastDisplayOptions { get; set; }
        /// <summary>
        /// Stored as given; nothing here checks that it is non-null or appears in the
        /// ToastDisplayOptions array.
        /// </summary>
        public ToastDisplayOption PrimaryDisplay { get; set; }

        public ToastDisplayOptionsChangedEventArgs(ToastDisplayOptionsChangedReason reason, ToastDisplayOption[] toastDisplayOptions, ToastDisplayOption primaryDisplay)
        {
            Reason = reason;
            ToastDisplayOptions = toastDisplayOptions;
            PrimaryDisplay = primaryDisplay;
        }
    }
}
