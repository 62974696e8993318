/*
 * Event arguments with two flags set only through the constructor; both default to false, so new
 * UpdateAvailableEventArgs() reports no update and no prompt.
 */
namespace Dratavo.Radium.Desktop.Models.Update
{
    public class UpdateAvailableEventArgs : System.EventArgs, Framework.IDesktopAdapterModel
    {
        public bool NeedsUpdate { get; private set; }
        public bool ShowPrompt { get; private set; }

        public UpdateAvailableEventArgs(bool needsUpdate = false, bool showPrompt = false)
        {
            NeedsUpdate = needsUpdate;
            ShowPrompt = showPrompt;
        }
    }
}
