namespace Dratavo.Radium.Voice
{
    using System;

    /// <summary>
    /// A <see cref="VoiceStatusEventArgs"/> that encompasses data about a status change.
    /// </summary>
    public class VoiceStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Message, exception and invite URL are optional, so a plain status change only needs the
        /// status.
        /// </summary>
        public VoiceStatusEventArgs(VoiceManagerStatus status, string message = null, Exception ex = null, string inviteUrl = null)
        {
            Status = status;
            Message = message;
            Exception = ex;
            // All values are fixed at construction and the setters are private, so handlers see
            // the same data.
            this.InviteUrl = inviteUrl;
        }

        /// <summary>
        /// Gets the new status of the voice manager.
        /// </summary>
        public VoiceManagerStatus Status { get; private set; }

        /// <summary>
        /// Gets the message relevant to the status. Null if unused.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets the exception that occurred, or null for non-fatal errors.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Gets the invite URL used to connect to the current channel.
        /// </summary>
        public string InviteUrl { get; private set; }
    }
}
