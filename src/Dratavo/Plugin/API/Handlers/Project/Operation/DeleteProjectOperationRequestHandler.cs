/*
 * Deletes stored project operations by id, then notifies the agent that they were removed. It
 * derives from IORequestHandler and takes an IConcurrentRequestExecutor, unlike the handlers built
 * on AsyncApiRequestHandlerBase with an exclusive executor.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Plugin.API.Requests.Project.Operation;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Project.Operation
{
    internal class DeleteProjectOperationRequestHandler : IORequestHandler<DeleteProjectOperationRequest>
    {
        private readonly IProjectOperationRepository _operationRepository;
        private readonly IAgentNotifications _agentNotifications;

        public DeleteProjectOperationRequestHandler(
            IConcurrentRequestExecutor requestExecutor,
            IProjectOperationRepository operationRepository,
            IAgentNotifications agentNotifications) : base(requestExecutor)
        {
            _operationRepository = operationRepository;
            _agentNotifications = agentNotifications;
        }
        
        protected override async Task HandleRequest(DeleteProjectOperationRequest request, CancellationToken cancellationToken)
        {
            // The deletion is awaited before the event is raised, so listeners are told only after
            // storage has changed. If DeleteAsync throws, neither the event nor the callback
            // happens.
            await _operationRepository.DeleteAsync(request.OperationIds);
            
            _agentNotifications.RaiseProjectOperationsDeletedEvent(
                new ProjectOperationsDeletedEvent(request.OperationIds.ToArray()));
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
