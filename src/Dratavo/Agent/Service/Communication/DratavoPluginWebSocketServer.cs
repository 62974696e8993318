/*
 * Accepts WebSocket connections on the loopback address at path /LandeZo and keeps those that pass
 * the origin and API key checks in a dictionary keyed by connection id. It sends serialized
 * messages to one connection or to all of them. Every accepted connection forwards its incoming
 * messages to the one IMessageHandler given to Start. When the last tracked connection closes,
 * OnDisconnected is raised.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Logging;
using Fleck;

namespace Dratavo.Agent.Service.Communication {
    public class DratavoPluginWebSocketServer : ISender {
        WebSocketServer _webSocketServer;

        ConcurrentDictionary<Guid, DratavoWebSocketConnection> _connections;

        IMessageHandler _messageHandler;
        public event EventHandler OnDisconnected;

        readonly string _apiKey;

        public DratavoPluginWebSocketServer(string apiKey) {
            _apiKey = apiKey;
            _connections = new ConcurrentDictionary<Guid, DratavoWebSocketConnection>();
        }

        public void Start(int port, IMessageHandler messageHandler) {
            _messageHandler = messageHandler;
            _webSocketServer = new WebSocketServer($"ws://127.0.0.1:{port}/LandeZo", true);
            _webSocketServer.Start(socket => {
                try {
                    // The origin is checked before the key, and the connection is tracked only if
                    // both checks pass; any exception is logged and rethrown.
                    ValidateConnectionOrigin(socket);
                    ValidateApiKey(socket);
                    var dratavoWebSocketConnection = new DratavoWebSocketConnection(socket, _messageHandler);
                    dratavoWebSocketConnection.Disconnected += _dratavoWebSocketConnection_Disconnected;
                    // A repeated id replaces the earlier entry.
                    _connections.AddOrUpdate(dratavoWebSocketConnection.Id, dratavoWebSocketConnection, (_, __) => dratavoWebSocketConnection);
                }
                catch (Exception ex) {
                    Logger.Error(ex, "An error occurred while creating a new WebSocket connection");
                    throw;
                }
            });
        }

        public void Close() {
            try {
                _webSocketServer?.Dispose();
            }
            catch (Exception ex) {
                Logger.Error(ex, "An error occurred while disposing of the web socket server");
            }
        }

        public async Task SendAsync(object message) {
            // Connections are sent to one after another; an exception from one, such as an
            // unavailable socket, ends the loop and reaches the caller.
            foreach (var connection in _connections.Values) {
                await connection.SendAsync(message);
            }
        }

        public async Task SendAsync(string clientSessionId, object message) {
            // Guid.Parse throws FormatException for an id that is not a Guid string; ids produced
            // by DratavoWebSocketConnection come from Guid.ToString, so they parse back.
            if (!_connections.TryGetValue(Guid.Parse(clientSessionId), out var connection)) {
                Logger.Warn("Unable to find WebSocket connection " + clientSessionId + ". Aborting send operation");
                return;
            }
            await connection.SendAsync(message);
        }

        void ValidateConnectionOrigin(IWebSocketConnection webSocketConnection) {
            // Only the exact, case-sensitive origin "cfapp" is accepted.
            if (webSocketConnection.ConnectionInfo.Origin == "cfapp") {
                return;
            }
            Logger.Warn("Web Socket connection from " + webSocketConnection.ConnectionInfo.Origin + " rejected");
            throw new Exception("Invalid connection origin: " + webSocketConnection.ConnectionInfo.Origin);
        }

        void ValidateApiKey(IWebSocketConnection socket) {
            if (_apiKey is null) return;
            // Header names match case-insensitively; a missing header yields the default pair,
            // whose Value is null.
            var token = socket.ConnectionInfo.Headers.FirstOrDefault(header => String.Equals(header.Key, "Authorization", StringComparison.OrdinalIgnoreCase)).Value;

            // The scheme is compared case-insensitively and the key ordinally: with key "abc",
            // "bearer abc" passes but "Bearer ABC" fails.
            if (token is null || !token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ||
                 !String.Equals(token.Substring("Bearer ".Length), _apiKey, StringComparison.Ordinal)) {
                throw new InvalidApiKeyException();
            }
        }

        void _dratavoWebSocketConnection_Disconnected(object sender, EventArgs e) {
            var dratavoWebSocketConnection = sender as DratavoWebSocketConnection;
            if (dratavoWebSocketConnection == null) return;
            _connections.TryRemove(dratavoWebSocketConnection.Id, out var connection);
            if (connection != null)
                connection.Disconnected -= _dratavoWebSocketConnection_Disconnected;
            // With two connections, the first close leaves one and returns here; the second close
            // empties the dictionary and raises OnDisconnected.
            if (_connections.Count > 0)
                return;
            OnDisconnected?.Invoke(this, e);
        }
    }
}
