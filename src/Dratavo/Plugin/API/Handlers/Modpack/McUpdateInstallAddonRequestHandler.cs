/*
 * Update step that installs an addon. The shared step arguments are parsed, and the instance,
 * operation and file identifiers are forwarded to the service. Success is reported after the
 * awaited call completes.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class McUpdateInstallAddonRequestHandler : AsyncApiRequestHandlerBase<McUpdateInstallAddonRequest>
    {
        const bool IsLongRunningRequest = true;

        private readonly IModpackInstanceService _modpackInstanceService;

        public McUpdateInstallAddonRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(McUpdateInstallAddonRequest request, System.Threading.CancellationToken cancellationToken)
        {
            McUpdateStepArgs addonArgs = McUpdateStepArgs.FromJson(request.Args);
            // An exception from the service leaves this method before the callback, so success is
            // never reported for a failed install.
            await _modpackInstanceService.InternalMcUpdateInstallAddonAsync(addonArgs.InstanceId, addonArgs.OperationId, addonArgs.FileId);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
