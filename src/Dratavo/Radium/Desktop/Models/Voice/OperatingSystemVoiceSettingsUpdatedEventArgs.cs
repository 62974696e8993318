namespace Dratavo.Radium.Desktop.Models.Voice
{
    using System;
    using Dratavo.Radium.Desktop.Framework;

    /// <summary>
    /// Event data with a single settable flag telling handlers whether the operating system's voice
    /// settings call for legacy audio.
    /// </summary>
    public class OperatingSystemVoiceSettingsUpdatedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public bool IsLegacyAudio { get; set; }

        public OperatingSystemVoiceSettingsUpdatedEventArgs(bool isLegacyAudio)
        {
            this.IsLegacyAudio = isLegacyAudio;
        }
    }
}
