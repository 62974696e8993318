/*
 * Adapts a server-mode Twitch.IPC Connection on a named pipe to IRadiumSocketServer, so registered
 * socket services can run over a pipe rather than a network port. The constructor subscribes to
 * the connection's data, connect, disconnect and error events, and each handler passes the event
 * on to every registered service. Incoming bytes are decoded as UTF-8 and given to all services
 * whatever their route. Outgoing text that a service raises through MessageSent is encoded as
 * UTF-8 and written to the same connection. Start tells the services a connection is being
 * attempted before it calls Connect.
 */
namespace Dratavo.Radium.Html.Providers.Ipc
{
    using System;
    using System.Text;
    using Dratavo.Radium.Html.Providers.RadiumSockets;
    using Twitch.IPC;

    public class IpcAdapterServer : IRadiumSocketServer
    {
        private readonly Connection _ipcConnection;
        private readonly System.Collections.Generic.Dictionary<string, ISocketService> _services = new System.Collections.Generic.Dictionary<string, ISocketService>();

        /// <summary>
        /// A pipe binds no network port, so callers always get -1.
        /// </summary>
        public int Port => -1;

        public IpcAdapterServer(string pipeName)
        {
            _ipcConnection = new Connection(Connection.Type.Server, pipeName);
            _ipcConnection.OnData += OnMessage;
            _ipcConnection.OnConnect += OnConnect;
            _ipcConnection.OnDisconnect += OnDisconnect;
            _ipcConnection.OnError += OnError;
        }

        private void OnDisconnect(object sender, EventArgs e)
        {
            foreach (var service in _services.Values)
            {
                service.OnDisconnect();
            }
        }

        private void OnError(object sender, EventArgs e)
        {
            foreach (var service in _services.Values)
            {
                service.OnError();
            }
        }

        private void OnConnect(object sender, EventArgs e)
        {
            foreach (var service in _services.Values)
            {
                service.OnConnect();
            }
        }

        private void OnConnecting()
        {
            foreach (var service in _services.Values)
            {
                service.OnConnecting();
            }
        }

        public void Start()
        {
            // Services are told first, so any state they set up for the attempt, such as a
            // timeout, is in place before the connection's events can arrive.
            OnConnecting();
            _ipcConnection.Connect();
        }

        public void Stop()
        {
            _ipcConnection.Disconnect();
        }

        /// <summary>
        /// There is no routing by key here: every service sees every message.
        /// </summary>
        public void OnMessage(object sender, DataEventArgs e)
        {
            var messageString = System.Text.Encoding.UTF8.GetString(e.Data);
            foreach (var service in _services.Values)
            {
                service.OnReceive(messageString);
            }
        }

        /// <summary>
        /// The factory is called with the route, and a repeated route replaces the earlier entry in
        /// the dictionary.
        /// </summary>
        public void AddService(string route, Func<string, ISocketService> serviceFactory)
        {
            var service = serviceFactory(route);
            service.MessageSent += OnMessageSent;
            _services[route] = service;
        }

        private void OnMessageSent(object sender, global::Dratavo.Radium.Html.Providers.RadiumSockets.SendMessageEventArgs e)
        {
            _ipcConnection.Send(System.Text.Encoding.UTF8.GetBytes(e.Message));
        }

        /// <summary>
        /// Unsubscribes the data and connect handlers before disconnecting.
        /// </summary>
        public void Dispose()
        {
            _ipcConnection.OnData -= OnMessage;
            _ipcConnection.OnConnect -= OnConnect;
            _ipcConnection.Disconnect();
        }
    }
}
