/*
 * Event data pairing an update reason with its voice session, both fixed at construction.
 */
using System;
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class SessionUpdatedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public SessionUpdatedReason Reason { get; private set; }
        public VoiceSessionInfo Session { get; private set; }

        /// <summary>
        /// Neither argument is checked, so a null session is stored exactly as given.
        /// </summary>
        public SessionUpdatedEventArgs(SessionUpdatedReason reason, VoiceSessionInfo session)
        {
            Reason = reason;
            Session = session;
        }
    }
}
