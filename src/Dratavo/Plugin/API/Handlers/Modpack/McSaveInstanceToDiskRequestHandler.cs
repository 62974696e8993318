/*
 * Saves one instance to disk. The instance identifier is read straight from the request rather
 * than parsed from a JSON argument string. The service save is awaited, and then success is
 * reported.
 */
using FenlaLia.Contract;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class McSaveInstanceToDiskRequestHandler : AsyncApiRequestHandlerBase<McSaveInstanceToDiskRequest>
    {
        const bool IsLongRunningRequest = true;
        private readonly IModpackInstanceService _modpackInstanceService;

        public McSaveInstanceToDiskRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(McSaveInstanceToDiskRequest request, System.Threading.CancellationToken cancellationToken)
        {
            await _modpackInstanceService.InternalMcSaveInstanceToDiskAsync(request.InstanceId);
            // Success is reported only after the awaited save returns without an exception.
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
