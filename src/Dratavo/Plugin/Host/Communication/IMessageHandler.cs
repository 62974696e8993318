namespace Dratavo.Plugin.Host.Communication
{
    /// <summary>
    /// Message handler interface. Used in order to route messages incoming
    /// to a host container.
    /// </summary>
    public interface IMessageHandler
    {
        /// <summary>
        /// Called for each incoming message with the session id of the connection that sent it.
        /// </summary>
        void OnMessage(string clientSessionId,string message, MessageType messageType);
    }
}
