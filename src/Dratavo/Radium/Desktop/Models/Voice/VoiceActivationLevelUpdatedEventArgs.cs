/*
 * Event data carrying a voice activation level as a double-precision value.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class VoiceActivationLevelUpdatedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public double ActivationLevel { get; set; }
    }
}
