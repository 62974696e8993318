namespace Dratavo.Plugin.Host.Communication
{
    /// <summary>
    /// Enum to indicate the type of a WebSocket message
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// A WebSocket message that will contain text
        /// </summary>
        Text,

        /// <summary>
        /// A WebSocket PING message
        /// </summary>
        Ping,

        /// <summary>
        /// A WebSocket message that will contain binary data
        /// </summary>
        Binary,

        /// <summary>
        /// A WebSocket message that will contain an unknown type of message
        /// </summary>
        Unknown
    }
}
