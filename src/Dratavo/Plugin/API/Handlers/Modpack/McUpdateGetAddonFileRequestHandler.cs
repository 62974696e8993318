/*
 * Update step that fetches an addon file. The shared step arguments are parsed, and the instance,
 * operation and file identifiers go to the service. A plain success callback follows once the
 * service call has been awaited.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class McUpdateGetAddonFileRequestHandler : AsyncApiRequestHandlerBase<McUpdateGetAddonFileRequest>
    {
        const bool IsLongRunningRequest = true;

        private readonly IModpackInstanceService _modpackInstanceService;

        public McUpdateGetAddonFileRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(McUpdateGetAddonFileRequest request, System.Threading.CancellationToken cancellationToken)
        {
            McUpdateStepArgs getAddonArgs = McUpdateStepArgs.FromJson(request.Args);
            // Nothing the awaited call yields is used. The caller learns only that the step
            // finished.
            await _modpackInstanceService.InternalMcUpdateGetAddonFileAsync(getAddonArgs.InstanceId, getAddonArgs.OperationId, getAddonArgs.FileId);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
