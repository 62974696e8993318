/*
 * Turns a client's join request into one app-service call for a game instance and group. It waits
 * for the result, then reports the success flag and error text back through the request's
 * callback.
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
    /// <summary>
    /// Joins a game instance to an existing sync group.
    /// </summary>
    internal class SyncJoinGroupRequestHandler : AsyncApiRequestHandlerBase<SyncJoinGroupRequest>
    {
        private readonly IAddonSyncAppService _addonSyncAppService;

        public SyncJoinGroupRequestHandler(
            IExclusiveRequestExecutor requestExecutor, 
            IInitializationService initializationService,
            IAddonSyncAppService addonSyncAppService) : base(requestExecutor, initializationService, true)
        {
            // This service is set once here, and each request makes exactly one join call through
            // it.
            _addonSyncAppService = addonSyncAppService;
        }

        protected override async Task HandleRequest(SyncJoinGroupRequest request, CancellationToken cancellationToken)
        {
            // ApplySnapshot is forwarded as given and decides whether the group's snapshot is
            // applied as part of joining.
            var joinRequest = new AddonSyncJoinGroupRequest { GameInstanceGuid = request.Guid, GroupId = request.GroupId, ApplySnapshot = request.ApplySnapshot};
            var response = await _addonSyncAppService.AddonSyncJoinGroupAsync(joinRequest);


            // The error reason is always an empty string here. The callback runs only after the
            // join call has completed.
            request.Callback(new Client.Contract.CallbackResult(response.Success, response.Error, ""));
        }
    }
}
