/*
 * Event data carrying an input device's name and fingerprint as settable strings.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class InputDeviceUpdatedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public string Name { get; set; }

        public string Fingerprint { get; set; }
    }
}
