/*
 * Update step that prepares an instance for updating. Only the instance and file identifiers of
 * the shared step arguments are used. The service's preparation result is returned through a typed
 * callback.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class McUpdatePrepareRequestHandler : AsyncApiRequestHandlerBase<McUpdatePrepareRequest>
    {
        const bool IsLongRunningRequest = true;
        private readonly IModpackInstanceService _modpackInstanceService;

        public McUpdatePrepareRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(McUpdatePrepareRequest request, System.Threading.CancellationToken cancellationToken)
        {
            McUpdateStepArgs updateArgs = McUpdateStepArgs.FromJson(request.Args);
            // OperationId from the parsed arguments is not passed on here, unlike most of the
            // other update steps.
            McUpdatePrepareResult result = await _modpackInstanceService.InternalMcUpdatePrepareAsync(updateArgs.InstanceId, updateArgs.FileId);
            request.Callback(new CallbackResult<McUpdatePrepareResult>(result));
        }
    }
}
