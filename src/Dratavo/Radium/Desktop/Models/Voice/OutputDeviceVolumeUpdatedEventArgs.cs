/*
 * Event data carrying an optional output device volume as a nullable float.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class OutputDeviceVolumeUpdatedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public float? Volume { get; set; }
    }
}
