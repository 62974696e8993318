/*
 * Declares the message kinds and the callback through which connections hand received messages to
 * a handler.
 */
namespace Dratavo.Agent.Service.Communication {
    public enum MessageType {
        Text,
        Ping,
        Binary,
        Unknown
    }

    public interface IMessageHandler {
        void OnMessage(string clientSessionId, string message, MessageType messageType);
    }
}
