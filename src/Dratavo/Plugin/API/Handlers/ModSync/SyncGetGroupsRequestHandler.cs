/*
 * Lists the addon sync groups for a game and passes the resulting array back through the request's
 * callback. The lookup is synchronous, so no task is awaited.
 */
using Dratavo.AppService.Sync;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.ModSync;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Plugin.App.Services;

namespace Dratavo.Plugin.API.Handlers.ModSync
{
    internal class SyncGetGroupsRequestHandler : AsyncApiRequestHandlerBase<SyncGetGroupsRequest>
    {
        private readonly IAddonSyncAppService _addonSyncAppService;

        public SyncGetGroupsRequestHandler(
            IExclusiveRequestExecutor requestExecutor, 
            IInitializationService initializationService,
            IAddonSyncAppService addonSyncAppService) : base(requestExecutor, initializationService, true)
        {
            _addonSyncAppService = addonSyncAppService;
        }

        protected override Task HandleRequest(SyncGetGroupsRequest request, CancellationToken cancellationToken)
        {
            // Groups are looked up by the request's GameID, whereas the other sync handlers key
            // their calls on a game instance Guid.
            var groups = _addonSyncAppService.AddonSyncGetGroups(request.GameID);
            // Only the groups array is passed to the CallbackResult constructor. The success and
            // error fields are whatever that constructor sets by default.
            request.Callback(new CallbackResult<Dratavo.Radium.DesktopService.Features.Mods.Models.AddonSyncGroupModel[]>(groups));
            
            return Task.CompletedTask;
        }
    }
}
