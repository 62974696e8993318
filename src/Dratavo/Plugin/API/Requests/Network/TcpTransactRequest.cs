/*
 * MediatR request describing a TCP exchange with a host and port: a request payload and a
 * follow-up payload, both as Base64 strings, and a timeout in milliseconds, plus the result
 * callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Network
{
    internal class TcpTransactRequest : 
        ApiRequestBase
    {
        internal TcpTransactRequest(string host, int port, string requestBase64, string followUpBase64, int timeoutMs, Action<object> callback)
            : base(callback)
        {
            Host = host;
            Port = port;
            RequestBase64 = requestBase64;
            FollowUpBase64 = followUpBase64;
            TimeoutMs = timeoutMs;
        }

        public string Host { get; }
        public int Port { get; }
        public string RequestBase64 { get; }
        public string FollowUpBase64 { get; }
        public int TimeoutMs { get; }
    }
}
