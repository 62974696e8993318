/*
 * Event data carrying a session controls window position as X and Y doubles.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class SessionControlsWindowPositionUpdated : EventArgs, IDesktopAdapterModel
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
