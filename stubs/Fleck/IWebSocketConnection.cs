// Stand-in for Fleck (see Fleck.csproj): one accepted WebSocket connection, as the host uses it.
using System;
using System.Threading.Tasks;

namespace Fleck
{
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        Action<Exception> OnError { get; set; }

        /// <summary>Sends a text message; completes when it was written.</summary>
        Task Send(string message);

        IWebSocketConnectionInfo ConnectionInfo { get; }

        /// <summary>True while the connection is open.</summary>
        bool IsAvailable { get; }
    }
}
