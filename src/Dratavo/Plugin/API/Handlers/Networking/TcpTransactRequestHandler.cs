/*
 * Sends a framed TCP round trip to a host and port and reports the reply. The request and
 * follow-up payloads arrive as base64 strings and are decoded to bytes. They are passed with a
 * timeout to ITcpRoundTripService, and the response bytes are re-encoded as base64 together with
 * the elapsed time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.Network;
using Dratavo.Plugin.Request;
using Dratavo.Server.Communication.Networking;
using Dratavo.Plugin.App.Services;

namespace Dratavo.Plugin.API.Handlers.Networking
{
    internal class TcpTransactRequestHandler : AsyncApiRequestHandlerBase<TcpTransactRequest>
    {
        private readonly ITcpRoundTripService _tcpRoundTripService;

        public TcpTransactRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            ITcpRoundTripService tcpRoundTripService) : base(requestExecutor, initializationService, true)
        {
            _tcpRoundTripService = tcpRoundTripService;
        }

        protected override async Task HandleRequest(TcpTransactRequest request, CancellationToken cancellationToken)
        {
            var requestBytes = Convert.FromBase64String(request.RequestBase64);
            // Convert.FromBase64String throws on null or malformed input, so both RequestBase64
            // and FollowUpBase64 must be valid base64. An empty string decodes to an empty byte
            // array.
            var followUpBytes = Convert.FromBase64String(request.FollowUpBase64);

            var result = await _tcpRoundTripService.SendFramedRoundTrip(
                request.Host,
                request.Port,
                requestBytes,
                followUpBytes,
                request.TimeoutMs);

            // A missing response is passed on as null rather than as an empty string, so the
            // caller can tell no reply from an empty reply.
            var responseBase64 = result.ResponseBytes == null
                ? null
                : Convert.ToBase64String(result.ResponseBytes);

            // The anonymous object's property names, responseBase64 and elapsedMs, are the field
            // names the caller sees once the result is serialized.
            request.Callback(new CallbackResult<object>(new
            {
                responseBase64,
                elapsedMs = result.ElapsedMs
            }));
        }
    }
}
