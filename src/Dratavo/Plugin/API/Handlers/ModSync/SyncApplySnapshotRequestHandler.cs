/*
 * Applies a saved addon sync snapshot to one game instance. The request's Guid becomes the
 * GameInstanceGuid of an AddonSyncApplySnapshotRequest. The service call is awaited, and its
 * Success and Error flags are passed back through the request's callback.
 */
using Dratavo.AppService.Sync;
using Dratavo.Plugin.API.Requests.ModSync;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Plugin.App.Services;
using Client = FenlaLia;

namespace Dratavo.Plugin.API.Handlers.ModSync
{
    internal class SyncApplySnapshotRequestHandler : AsyncApiRequestHandlerBase<SyncApplySnapshotRequest>
    {
        private readonly IAddonSyncAppService _addonSyncAppService;

        public SyncApplySnapshotRequestHandler(
            IExclusiveRequestExecutor requestExecutor, 
            IInitializationService initializationService,
            IAddonSyncAppService addonSyncAppService) : base(requestExecutor, initializationService, true)
        {
            _addonSyncAppService = addonSyncAppService;
        }

        protected override async Task HandleRequest(SyncApplySnapshotRequest request, CancellationToken cancellationToken)
        {
            var response = await _addonSyncAppService.AddonSyncApplySnapshotAsync(
                new AddonSyncApplySnapshotRequest { GameInstanceGuid = request.Guid});
            
            // The third CallbackResult argument is always an empty string here, so when Success is
            // false the caller gets only the Error text and no error reason.
            request.Callback(new Client.Contract.CallbackResult(response.Success, response.Error, ""));
        }
    }
}
