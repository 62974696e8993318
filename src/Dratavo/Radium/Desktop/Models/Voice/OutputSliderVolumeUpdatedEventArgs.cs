/*
 * Event data carrying an output slider volume as a non-nullable float.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class OutputSliderVolumeUpdatedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public float Volume { get; set; }
    }
}
