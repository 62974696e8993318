/*
 * Update step that deletes overrides for an instance. It parses the shared step arguments and
 * forwards the instance, operation and file identifiers to the service. Success is reported only
 * if the awaited call did not throw.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class McUpdateDeleteOverridesRequestHandler : AsyncApiRequestHandlerBase<McUpdateDeleteOverridesRequest>
    {
        const bool IsLongRunningRequest = true;

        private readonly IModpackInstanceService _modpackInstanceService;

        public McUpdateDeleteOverridesRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(McUpdateDeleteOverridesRequest request, System.Threading.CancellationToken cancellationToken)
        {
            McUpdateStepArgs deleteOverridesArgs = McUpdateStepArgs.FromJson(request.Args);
            // Uses the same three identifiers as the apply-metadata, get-addon and install-addon
            // steps, passed in the order instance, operation, file.
            await _modpackInstanceService.InternalMcUpdateDeleteOverridesAsync(deleteOverridesArgs.InstanceId, deleteOverridesArgs.OperationId, deleteOverridesArgs.FileId);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
