/*
 * Removes a computer from an addon sync setup for one game instance. The request's Guid and
 * ComputerGuid are copied into an AddonSyncRemoveComputerRequest, the service call is awaited, and
 * its Success and Error are returned through the callback.
 */
using Dratavo.AppService.Sync;
using FenlaLia.Contract.Mods.Sync;
using Dratavo.Plugin.API.Requests.ModSync;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Plugin.App.Services;
using Client = FenlaLia;

namespace Dratavo.Plugin.API.Handlers.ModSync
{
    internal class SyncRemoveComputerRequestHandler : AsyncApiRequestHandlerBase<SyncRemoveComputerRequest>
    {
        private readonly IAddonSyncAppService _addonSyncAppService;

        public SyncRemoveComputerRequestHandler(
            IExclusiveRequestExecutor requestExecutor, 
            IInitializationService initializationService,
            IAddonSyncAppService addonSyncAppService) : base(requestExecutor, initializationService, true)
        {
            _addonSyncAppService = addonSyncAppService;
        }

        protected override async Task HandleRequest(SyncRemoveComputerRequest request, CancellationToken cancellationToken)
        {
            var response = await _addonSyncAppService.AddonSyncRemoveComputerAsync(
                new AddonSyncRemoveComputerRequest { GameInstanceGuid = request.Guid, ComputerGuid = request.ComputerGuid});
            
            // The error reason slot is left empty, so a failed removal reports only the Error
            // text.
            request.Callback(new Client.Contract.CallbackResult(response.Success, response.Error, ""));
        }
    }
}
