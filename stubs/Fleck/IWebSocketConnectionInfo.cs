// Stand-in for Fleck (see Fleck.csproj): what is known of a connection from its handshake.
using System;
using System.Collections.Generic;

namespace Fleck
{
    public interface IWebSocketConnectionInfo
    {
        Guid Id { get; }
        string Origin { get; }
        IDictionary<string, string> Headers { get; }
    }
}
