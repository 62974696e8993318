/*
 * Event data carrying a preferred voice port number as an integer.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class PreferredVoicePortUpdatedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public int Port { get; set; }
    }
}
