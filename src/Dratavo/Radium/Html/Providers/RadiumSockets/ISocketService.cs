/*
 * Contract for a route-bound service that gets connection lifecycle callbacks and text messages
 * from a server, and raises MessageSent with its outgoing text.
 */
namespace Dratavo.Radium.Html.Providers.RadiumSockets
{
    using System;

    public interface ISocketService
    {
        event EventHandler<SendMessageEventArgs> MessageSent;

        string Route { get; }

        string ID { get; set; }

        void OnConnecting();

        void OnConnect();

        void OnDisconnect();

        void OnReceive(string message);

        void OnError();

        void Send(string methodName, params object[] args);
    }
}
