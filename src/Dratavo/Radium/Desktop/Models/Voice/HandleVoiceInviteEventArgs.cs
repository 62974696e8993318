namespace Dratavo.Radium.Desktop.Models.Voice
{
    using System;
    using Dratavo.Radium.Desktop.Framework;

    /// <summary>
    /// Event data pairing a voice invite URL with whether to accept it; both values come from the
    /// constructor and remain settable afterwards.
    /// </summary>
    public class HandleVoiceInviteEventArgs : EventArgs, IDesktopAdapterModel
    {
        public string InviteUrl { get; set; }

        public bool Accept { get; set; }

        public HandleVoiceInviteEventArgs(string inviteUrl, bool accept)
        {
            this.InviteUrl = inviteUrl;
            this.Accept = accept;
        }
    }
}
