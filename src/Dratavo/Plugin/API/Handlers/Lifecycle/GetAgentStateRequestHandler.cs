/*
 * Answers whether the agent has finished initializing: it reports Idle once the initialization
 * service says it is initialized, and Initializng before that.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.Lifecycle;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Lifecycle
{
    internal class GetAgentStateRequestHandler : AsyncApiRequestHandlerBase<GetAgentStateRequest>
    {
        private readonly IInitializationService _initializationService;

        public GetAgentStateRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService
        ) : base(requestExecutor, initializationService)
        {
            _initializationService = initializationService;
        }

        protected override Task HandleRequest(GetAgentStateRequest request, CancellationToken cancellationToken)
        {
            // The flag is read once per request, so the answer can be outdated if initialization
            // completes right after this line.
            var state = _initializationService.IsInitialized ? AgentState.Idle : AgentState.Initializng;
            request.Callback(new CallbackResult<AgentState>(true)
            {
                data = state
            });

            return Task.CompletedTask;

        }
    }
}
