/*
 * Asks ICancellationService to cancel the operation named by the request's OperationId, then
 * replies through the callback. The work is synchronous, so the handler returns a completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.Operation;
using Dratavo.Plugin.API.Requests.Project.Operation;
using Dratavo.Plugin.Request;
using Dratavo.Plugin.App.Services;

namespace Dratavo.Plugin.API.Handlers.Project.Operation
{
    internal class CancelOperationRequestHandler : AsyncApiRequestHandlerBase<CancelOperationRequest>
    {
        private readonly ICancellationService _cancellationService;

        public CancelOperationRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            ICancellationService cancellationService) : base(requestExecutor, initializationService, true)
        {
            _cancellationService = cancellationService;
        }
        
        protected override Task HandleRequest(CancelOperationRequest request, CancellationToken cancellationToken)
        {
            _cancellationService.CancelOperation(request.OperationId);
            
            // No result is read from CancelOperation, so the reply is true whenever that call
            // returns without throwing.
            request.Callback(new CallbackResult(true, "", ""));
            
            return Task.CompletedTask;
        }
    }
}
