using Fleck;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Logging;
using Dratavo.Plugin.Host.Protocol;
using Dratavo.Plugin.Service.Communication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.Plugin.Host.Communication
{
    /// <summary>
    /// Implements the communication channel that uses a web socket connection
    /// for two way plugin communication.
    /// </summary>
    public class DratavoPluginWebSocketServer : ISender
    {
        private WebSocketServer _webSocketServer;
        private Dictionary<Guid, DratavoWebSocketConnection> _connections;
        private readonly object _connectionsLock = new object();
        private IMessageHandler _messageHandler;
        public event EventHandler OnDisconnected;
        public DratavoPluginWebSocketServer()
        {
            _connections = new Dictionary<Guid, DratavoWebSocketConnection>();
        }

        public void Start(int port, IMessageHandler messageHandler)
        {
            _messageHandler = messageHandler;
            // Listens on the loopback address only, at the fixed LandeZo path, so only local
            // clients can connect.
            _webSocketServer = new WebSocketServer(string.Format("ws://127.0.0.1:{0}/LandeZo", port),true);
            _webSocketServer.Start(socket =>
            {
                // Each new socket gets its own connection object keyed by its Id, which is the
                // session id later passed to SendAsync.
                var dratavoWebSocketConnection = new DratavoWebSocketConnection(socket,_messageHandler);
                dratavoWebSocketConnection.Disconnected += _dratavoWebSocketConnection_Disconnected;
                lock (_connectionsLock)
                {
                    _connections.Add(dratavoWebSocketConnection.Id,dratavoWebSocketConnection);
                }
            });
        }

        /// <summary>
        /// Dispose errors are logged and swallowed so shutdown can go on to the adapter.
        /// </summary>
        public void Close()
        {
            try
            {
                _webSocketServer?.Dispose();
            }
            catch (Exception e)
            {
                Logger.Error(e,"An error occurred while disposing of the web socket server");
            }
        }

        #region ISender

        /// <summary>
        /// Broadcasts to every connection in turn; each send is awaited before the next starts.
        /// </summary>
        public async Task SendAsync(JObject message)
        {
            List<DratavoWebSocketConnection> snapshot;
            lock (_connectionsLock)
            {
                snapshot = _connections.Values.ToList();
            }
            foreach (var connection in snapshot)
            {
                await connection.SendAsync(message);
            }
        }

        /// <summary>
        /// clientSessionId must be a Guid string, or Guid.Parse throws; an unknown session is
        /// logged and the send is skipped.
        /// </summary>
        public async Task SendAsync(string clientSessionId, JObject message)
        {
            DratavoWebSocketConnection connection;
            bool found;
            lock (_connectionsLock)
            {
                found = _connections.TryGetValue(Guid.Parse(clientSessionId), out connection);
            }
            if (!found)
            {
                Logger.Warn("Unable to find WebSocket connection "+clientSessionId+". Aborting send operation");
                return;
            }

            await connection.SendAsync(message);
        }

        #endregion

        /// <summary>
        /// Event handler for client connections dropping.
        /// </summary>
        /// <remarks>
        /// When any client drops from the server, we will check if all clients dropped.
        /// If we find that all clients have dropped, we will raise an event
        /// to let subscribers know about the disconnection.
        /// </remarks>
        private void _dratavoWebSocketConnection_Disconnected(object sender, EventArgs e)
        {
            var connection = sender as DratavoWebSocketConnection;
            if (connection == null)
            {
                return;
            }

            bool anyLeft;
            lock (_connectionsLock)
            {
                // Remove the connection
                if (_connections.TryGetValue(connection.Id, out DratavoWebSocketConnection dratavoWebSocket))
                {
                    // Unsubscribing before removal keeps the server from holding a reference to a
                    // dropped connection.
                    dratavoWebSocket.Disconnected -= _dratavoWebSocketConnection_Disconnected;
                    _connections.Remove(connection.Id);
                }

                anyLeft = _connections.Count > 0;
            }

            // OnDisconnected fires only when the last connection drops.
            if (anyLeft)
            {
                return;
            }

            OnDisconnected?.Invoke(this,e);
        }
    }
}
