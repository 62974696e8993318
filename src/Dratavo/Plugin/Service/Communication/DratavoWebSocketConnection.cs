/*
 * Wraps a Fleck web socket connection for the plugin service. The constructor wires the socket's
 * open, close, error and message callbacks: it forwards each text message, tagged with this
 * connection's Id, to the message handler, and it raises Disconnected when the socket closes.
 * SendAsync serializes a JSON object and writes it to the socket.
 */
namespace Dratavo.Plugin.Service.Communication
{
    using System;
    using System.Threading.Tasks;
    using Dratavo.Logging;
    using Dratavo.Plugin.Host.Communication;
    using Fleck;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Linq;

    internal class DratavoWebSocketConnection
    {
        public event EventHandler Disconnected;

        private readonly IWebSocketConnection _webSocketConnection;
        private readonly IMessageHandler _messageHandler;
        private readonly StringEnumConverter _jsonEnumStringConvertor = new StringEnumConverter();

        public DratavoWebSocketConnection(IWebSocketConnection webSocketConnection, IMessageHandler messageHandler)
        {
            _webSocketConnection = webSocketConnection;
            _messageHandler = messageHandler;
            _webSocketConnection.OnOpen = () => Logger.Info("Web Socket session connected");
            _webSocketConnection.OnClose = () =>
            {
                Logger.Info("Web Socket session disconnected");
                // The null-conditional invoke avoids an exception when nothing has subscribed.
                Disconnected?.Invoke(this, EventArgs.Empty);
            };

            _webSocketConnection.OnError = ex => Logger.Error(ex, "Web Socket connection error");
            _webSocketConnection.OnMessage = message =>
            {
                // Exceptions thrown by the handler are logged here and do not propagate out of the
                // socket's message callback.
                try
                {
                    _messageHandler.OnMessage(Id.ToString(), message, Dratavo.Plugin.Host.Communication.MessageType.Text);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Error parsing message");
                }
            };
        }

        /// <summary>
        /// The handler receives this Fleck connection Id as a string so it can tell connections
        /// apart.
        /// </summary>
        public Guid Id => _webSocketConnection.ConnectionInfo.Id;

        public Task SendAsync(JObject data)
        {
            // A null socket and an unavailable one both fail the != true test, so either throws
            // before any serialization.
            if (_webSocketConnection?.IsAvailable != true)
            {
                throw new InvalidOperationException("Failed sending websocket message. Socket connection is unavailable");
            }

            // Writes compact JSON, with enum values written as their names rather than as numbers.
            string serializedData = data.ToString(Formatting.None, _jsonEnumStringConvertor);
            return _webSocketConnection.Send(serializedData);
        }
    }
}
