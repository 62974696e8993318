namespace Dratavo.Radium.Desktop.Models.Voice
{
    using System;
    using NorsaRex.Contracts;
    using Dratavo.Radium.Desktop.Framework;

    /// <summary>
    /// Event data carrying the reason the current user was disconnected, as a UserDisconnectReason
    /// that can still be changed after construction.
    /// </summary>
    public class CurrentUserDisconnectedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public UserDisconnectReason Reason { get; set; }

        public CurrentUserDisconnectedEventArgs(UserDisconnectReason reason)
        {
            this.Reason = reason;
        }
    }
}
