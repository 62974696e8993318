/*
 * Wraps one Fleck socket and sets its open, close, error and message callbacks once in the
 * constructor. Received text goes to the message handler under this connection's id, and a close
 * raises Disconnected so the server drops the connection. SendAsync serializes a value to JSON,
 * with enums written as names, and sends it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Logging;
using Fleck;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.Agent.Service.Communication {
    class DratavoWebSocketConnection {
        private readonly IWebSocketConnection _webSocketConnection;
        readonly StringEnumConverter _jsonEnumStringConvertor = new StringEnumConverter();
        private readonly IMessageHandler _messageHandler;

        readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        public event EventHandler Disconnected;

        public DratavoWebSocketConnection(IWebSocketConnection webSocketConnection, IMessageHandler messageHandler) {
            _webSocketConnection = webSocketConnection;
            _messageHandler = messageHandler;
            _webSocketConnection.OnOpen = () => {
                Logger.Info("Web Socket session connected");
            };
            _webSocketConnection.OnClose = () => {
                Logger.Info("Web Socket session disconnected");
                Disconnected?.Invoke(this, EventArgs.Empty);
            };
            _webSocketConnection.OnError = ex => {
                Logger.Error(ex, "Web Socket connection error");
            };
            _webSocketConnection.OnMessage = message => {
                try {
                    // Handler exceptions are logged here so they do not escape into the socket's
                    // receive callback.
                    _messageHandler.OnMessage(Id.ToString(), message, MessageType.Text);
                }
                catch (Exception ex) {
                    Logger.Error(ex, "Error parsing message");
                }
            };
        }

        public Guid Id => _webSocketConnection.ConnectionInfo.Id;

        public async Task SendAsync(object data) {
            // Serialization runs outside the lock; the semaphore lets only one Send per connection
            // run at a time.
            var jsonStr = JsonConvert.SerializeObject(data, _jsonEnumStringConvertor);
            await _sendLock.WaitAsync();
            try {
                // A closed or null socket throws instead of dropping the message silently; the
                // finally block still releases the lock.
                if (_webSocketConnection?.IsAvailable != true) {
                    throw new InvalidOperationException("Failed sending websocket message. Socket connection is unavailable");
                }

                await _webSocketConnection.Send(jsonStr);
            }
            finally {
                _sendLock.Release();
            }
        }
    }
}
