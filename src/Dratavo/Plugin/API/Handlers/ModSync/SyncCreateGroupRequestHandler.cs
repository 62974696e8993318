/*
 * Creates a named addon sync group for a game instance. The request's Guid and Name are copied
 * into an AddonSyncCreateGroupRequest, the service call is awaited, and its outcome is reported
 * through the request's callback.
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
    internal class SyncCreateGroupRequestHandler : AsyncApiRequestHandlerBase<SyncCreateGroupRequest>
    {
        private readonly IAddonSyncAppService _addonSyncAppService;

        public SyncCreateGroupRequestHandler(
            IExclusiveRequestExecutor requestExecutor, 
            IInitializationService initializationService,
            IAddonSyncAppService addonSyncAppService) : base(requestExecutor, initializationService, true)
        {
            _addonSyncAppService = addonSyncAppService;
        }

        protected override async Task HandleRequest(SyncCreateGroupRequest request, CancellationToken cancellationToken)
        {
            var response = await _addonSyncAppService.AddonSyncCreateGroupAsync(
                new AddonSyncCreateGroupRequest { GameInstanceGuid = request.Guid, Name = request.Name});
            
            // ErrorReason is sent as its ToString text in the third slot. Among these sync
            // handlers, only this one fills that slot, so callers can tell why a group creation
            // failed.
            request.Callback(new Client.Contract.CallbackResult(response.Success, response.Error, response.ErrorReason.ToString()));
        }
    }
}
