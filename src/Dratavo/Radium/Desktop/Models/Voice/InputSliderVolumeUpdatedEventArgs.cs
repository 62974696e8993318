/*
 * Event data carrying an input slider volume as a non-nullable float.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class InputSliderVolumeUpdatedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public float Volume { get; set; }
    }
}
