/*
 * Pairs a display's device name with a friendly name; the constructor stores both values unchanged
 * in settable properties.
 */
namespace Dratavo.Radium.Desktop.Models.Toasts
{
    public class ToastDisplayOption
    {
        public string DeviceName { get; set; }
        public string FriendlyName { get; set; }

        public ToastDisplayOption(string deviceName, string friendlyName)
        {
            DeviceName = deviceName;
            FriendlyName = friendlyName;
        }
    }
}
