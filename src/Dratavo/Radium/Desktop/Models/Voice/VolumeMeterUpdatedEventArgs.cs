/*
 * Event arguments carrying one volume meter reading as a double percentage, set in the constructor
 * and settable afterwards.
 */
namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class VolumeMeterUpdatedEventArgs : System.EventArgs, Framework.IDesktopAdapterModel
    {
        public double Percentage { get; set; }

        public VolumeMeterUpdatedEventArgs(double percentage)
        {
            Percentage = percentage;
        }
    }
}
