/*
 * Takes a game instance out of its sync group by building a leave request from the instance guid
 * alone. It awaits the app service and passes the result to the request's callback.
 */
using Dratavo.AppService.Sync;
using Dratavo.Plugin.API.Requests.ModSync;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Plugin.App.Services;
using Client = FenlaLia;

namespace Dratavo.Plugin.API.Handlers.ModSync
{
    using Dratavo.Radium.DesktopService.Features.Mods.Contracts;

    /// <summary>
    /// Removes a game instance from its sync group. The group is implied by the instance, so no
    /// group id is sent.
    /// </summary>
    internal class SyncLeaveGroupRequestHandler : AsyncApiRequestHandlerBase<SyncLeaveGroupRequest>
    {
        private readonly IAddonSyncAppService _addonSyncAppService;

        public SyncLeaveGroupRequestHandler(
            IExclusiveRequestExecutor requestExecutor, 
            IInitializationService initializationService,
            IAddonSyncAppService addonSyncAppService) : base(requestExecutor, initializationService, true)
        {
            _addonSyncAppService = addonSyncAppService;
        }

        protected override async Task HandleRequest(SyncLeaveGroupRequest request, CancellationToken cancellationToken)
        {
            // The service's response supplies the success flag and error text that the callback
            // sends on.
            var response = await _addonSyncAppService.AddonSyncLeaveGroupAsync(
                new AddonSyncLeaveGroupRequest { GameInstanceGuid = request.Guid});

            // An empty error reason is sent, as in every sync handler here except group creation.
            request.Callback(new Client.Contract.CallbackResult(response.Success, response.Error, ""));
        }
    }
}
