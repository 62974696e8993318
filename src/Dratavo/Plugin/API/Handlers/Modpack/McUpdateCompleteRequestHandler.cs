/*
 * Finishes a modpack update for an instance. The JSON arguments give an instance identifier and a
 * reason, and the reason is cast to the domain's operation completion reason. The service call is
 * awaited before success is reported.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class McUpdateCompleteRequestHandler : AsyncApiRequestHandlerBase<McUpdateCompleteRequest>
    {
        const bool IsLongRunningRequest = true;

        private readonly IModpackInstanceService _modpackInstanceService;

        public McUpdateCompleteRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(McUpdateCompleteRequest request, System.Threading.CancellationToken cancellationToken)
        {
            McUpdateCompleteArgs updateCompleteArgs = McUpdateCompleteArgs.FromJson(request.Args);
            // The explicit enum cast does not validate the reason, so a number outside the defined
            // members is passed to the service as is.
            await _modpackInstanceService.InternalMcUpdateCompleteAsync(updateCompleteArgs.InstanceId, (Dratavo.Domain.Projects.Operation.OperationCompletionReason)updateCompleteArgs.Reason);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
