namespace Dratavo.Radium.Desktop.Models.Voice
{
    using System;
    using Dratavo.Radium.Desktop.Framework;

    /// <summary>
    /// Event data carrying one flag for whether an automatic gain control prompt is active; the
    /// flag stays settable after construction.
    /// </summary>
    public class AutoGainControlPromptUpdatedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public bool IsPrompting { get; set; }

        public AutoGainControlPromptUpdatedEventArgs(bool isPrompting)
        {
            this.IsPrompting = isPrompting;
        }
    }
}
