using NorsaRex.Contracts;

namespace Dratavo.Radium.Voice
{
    using System;

    /// <summary>
    /// A <see cref="UserDisconnectedEventArgs"/> that indicates how the user was disconnected.
    /// </summary>
    public class UserDisconnectedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the reason the user was disconnected.
        /// </summary>
        public UserDisconnectReason Reason { get; set; }

        /// <summary>
        /// The reason is fixed at construction here, though the public setter still lets handlers
        /// replace it afterwards.
        /// </summary>
        public UserDisconnectedEventArgs(UserDisconnectReason reason)
        {
            this.Reason = reason;
        }
    }
}
