namespace Dratavo.Radium.Html.Providers.RadiumSockets
{
    using System;
    using System.IO;

    /// <summary>
    /// A message a socket service hands to its server for delivery: text, or a stream when Stream
    /// is set.
    /// </summary>
    public class SendMessageEventArgs : EventArgs
    {
        public SendMessageEventArgs(string message)
        {
            Message = message;
        }

        public SendMessageEventArgs(Stream stream)
        {
            Stream = stream;
        }

        public string Message { get; private set; }

        public Stream Stream { get; private set; }
    }
}
