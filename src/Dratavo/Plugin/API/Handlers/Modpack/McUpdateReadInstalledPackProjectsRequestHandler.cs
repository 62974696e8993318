/*
 * Update step that reads which pack projects an instance has installed. The shared step arguments
 * supply the instance, operation and file identifiers. The service's answer goes back to the
 * caller inside a typed callback.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class McUpdateReadInstalledPackProjectsRequestHandler : AsyncApiRequestHandlerBase<McUpdateReadInstalledPackProjectsRequest>
    {
        const bool IsLongRunningRequest = true;

        private readonly IModpackInstanceService _modpackInstanceService;

        public McUpdateReadInstalledPackProjectsRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(McUpdateReadInstalledPackProjectsRequest request, System.Threading.CancellationToken cancellationToken)
        {
            McUpdateStepArgs readProjectArgs = McUpdateStepArgs.FromJson(request.Args);
            // This result type matches what the update-install handler builds from its own
            // arguments, so a caller can pass this data back in that step's arguments.
            McUpdateInstalledPackProjects result = await _modpackInstanceService.InternalMcUpdateReadInstalledPackProjectsAsync(readProjectArgs.InstanceId, readProjectArgs.OperationId, readProjectArgs.FileId);
            // Typed result instead of a plain success flag, carrying the installed pack files and
            // project identifiers.
            request.Callback(new CallbackResult<McUpdateInstalledPackProjects>(result));
        }
    }
}
