/*
 * Event data carrying an error message as text; the message stays settable after construction and
 * is stored unchecked.
 */
using System;
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class VoiceErrorEventArgs : EventArgs, IDesktopAdapterModel
    {
        public string Message { get; set; }

        public VoiceErrorEventArgs(string message)
        {
            Message = message;
        }
    }
}
