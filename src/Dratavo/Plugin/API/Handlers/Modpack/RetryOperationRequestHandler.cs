/*
 * Forwards the retry request's operation id to the operation retry service and, once the retry
 * task completes, signals success through the callback.
 */
using FenlaLia.Contract;
using Dratavo.Domain.Operation;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    /// <summary>
    /// Request handler for retrying a previously failed operation.
    /// </summary>
    /// <remarks>
    /// This request handler retries a prior operation that has failed.
    /// </remarks>
    internal class RetryOperationRequestHandler : AsyncApiRequestHandlerBase<RetryOperationRequest>
    {
        private readonly IOperationRetryService _operationRetryService;

        public RetryOperationRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IOperationRetryService operationRetryService) : base(requestExecutor, initializationService, true)
        {
            _operationRetryService = operationRetryService;
        }

        protected override async Task HandleRequest(RetryOperationRequest request, CancellationToken cancellationToken)
        {
            // The id is passed as a string with no GUID check here, unlike the install handler's
            // validation of operation ids.
            await _operationRetryService.RetryOperationAsync(request.OperationId);

            // An exception from the retry skips this line, so success is only reported when the
            // retry completes normally.
            request.Callback(new CallbackResult(true));
        }
    }
}
