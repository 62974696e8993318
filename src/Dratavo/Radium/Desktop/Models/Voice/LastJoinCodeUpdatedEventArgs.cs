/*
 * Event data carrying the last join code as a settable string.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class LastJoinCodeUpdatedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public string JoinCode { get; set; }
    }
}
