// Stand-in for Fleck (see Fleck.csproj): a WebSocket server at a ws:// location, served by
// WebSocketSharp. Every new connection is handed to the Start callback before its OnOpen runs.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    /// <summary>
    /// Serves WebSocket clients through WebSocketSharp. Start registers a session type at the
    /// location's path and keeps the listening server for Dispose to stop. Each session wraps
    /// itself in a Connection and forwards text messages, closes and errors to the handlers that
    /// the Start callback set on it.
    /// </summary>
    public class WebSocketServer : IDisposable
    {
        private readonly Uri _location;
        private WebSocketSharp.Server.WebSocketServer _server;

        /// <summary>
        /// supportDualStack is ignored here, while Fleck uses it to let an IPv6 listener also
        /// accept IPv4 clients.
        /// </summary>
        public WebSocketServer(string location, bool supportDualStack = true)
        {
            _location = new Uri(location);
        }

        public string Location => _location.ToString();

        /// <summary>
        /// Starts listening; throws when the address cannot be bound (for example a port in use).
        /// </summary>
        public void Start(Action<IWebSocketConnection> config)
        {
            var server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Parse(_location.Host), _location.Port);
            server.AddWebSocketService<SocketSession>(_location.AbsolutePath, session => session.Config = config);
            server.Start();
            if (!server.IsListening)
            {
                throw new InvalidOperationException("Unable to listen on " + _location);
            }
            _server = server;
        }

        public void Dispose()
        {
            var server = _server;
            _server = null;
            if (server != null && server.IsListening)
            {
                server.Stop();
            }
        }

        /// <summary>One WebSocketSharp session; it forwards its events to a connection object.</summary>
        private class SocketSession : WebSocketBehavior
        {
            private Connection _connection;

            public Action<IWebSocketConnection> Config { get; set; }

            protected override void OnOpen()
            {
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string key in Context.Headers.AllKeys)
                {
                    headers[key] = Context.Headers[key];
                }
                _connection = new Connection(this, new ConnectionInfo(Guid.NewGuid(), Context.Origin, headers));
                try
                {
                    Config(_connection);
                }
                catch (Exception)
                {
                    // A connection the server refuses is closed at once.
                    _connection = null;
                    Context.WebSocket.Close(CloseStatusCode.PolicyViolation);
                    return;
                }
                _connection.OnOpen?.Invoke();
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                // Binary frames are dropped, where Fleck passes them to OnBinary.
                if (e.IsText)
                {
                    _connection?.OnMessage?.Invoke(e.Data);
                }
            }

            protected override void OnClose(CloseEventArgs e) => _connection?.OnClose?.Invoke();

            protected override void OnError(ErrorEventArgs e) => _connection?.OnError?.Invoke(e.Exception ?? new Exception(e.Message));

            public bool IsOpen => State == WebSocketState.Open;

            public Task SendText(string message)
            {
                var sent = new TaskCompletionSource<bool>();
                SendAsync(message, ok =>
                {
                    if (ok) sent.TrySetResult(true);
                    else sent.TrySetException(new InvalidOperationException("WebSocket send failed"));
                });
                return sent.Task;
            }
        }

        private class Connection : IWebSocketConnection
        {
            private readonly SocketSession _session;

            public Connection(SocketSession session, IWebSocketConnectionInfo info)
            {
                _session = session;
                ConnectionInfo = info;
            }

            public Action OnOpen { get; set; }
            public Action OnClose { get; set; }
            public Action<string> OnMessage { get; set; }
            public Action<Exception> OnError { get; set; }
            public IWebSocketConnectionInfo ConnectionInfo { get; }
            public bool IsAvailable => _session.IsOpen;

            public Task Send(string message)
            {
                // Like Fleck: a send on a closed connection is dropped.
                return IsAvailable ? _session.SendText(message) : Task.FromResult(false);
            }
        }

        private class ConnectionInfo : IWebSocketConnectionInfo
        {
            public ConnectionInfo(Guid id, string origin, IDictionary<string, string> headers)
            {
                Id = id;
                Origin = origin;
                Headers = headers;
            }

            public Guid Id { get; }
            public string Origin { get; }
            public IDictionary<string, string> Headers { get; }
        }
    }
}
