/*
 * Signature for handling a named command together with its HttpListener request context.
 */
namespace Dratavo.Radium.Utilities
{
    using System.Net;
    using System.Runtime.Serialization.Json;

    public delegate void HttpCommandHandler(string command, HttpListenerContext context);
}
