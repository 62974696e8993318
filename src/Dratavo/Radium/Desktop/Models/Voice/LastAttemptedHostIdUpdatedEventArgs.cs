/*
 * Event data carrying the last attempted host ID as a plain integer.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class LastAttemptedHostIdUpdatedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public int LastAttemptedHostId { get; set; }
    }
}
