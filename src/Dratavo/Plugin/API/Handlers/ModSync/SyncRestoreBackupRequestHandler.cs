/*
 * Restores a game instance's mod-sync backup by asking the addon sync service to apply a snapshot
 * for the instance Guid, and reports the service's own success flag and error back to the caller.
 */
using Dratavo.AppService.Sync;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.ModSync;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Events;
using Dratavo.Plugin.Request;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.ModSync
{
    internal class SyncRestoreBackupRequestHandler : AsyncApiRequestHandlerBase<SyncRestoreBackupRequest>
    {
        private readonly IAddonSyncAppService _addonSyncAppService;

        public SyncRestoreBackupRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IAddonSyncAppService addonSyncAppService) : base(requestExecutor, initializationService, true)
        {
            _addonSyncAppService = addonSyncAppService;
        }

        protected override async Task HandleRequest(SyncRestoreBackupRequest request, CancellationToken cancellationToken)
        {
            // The snapshot request is built with the instance Guid as its only value.
            CommonAddonResponse response = await _addonSyncAppService.AddonSyncApplySnapshotAsync(new AddonSyncApplySnapshotRequest {
                GameInstanceGuid = request.Guid
            });
            // Failure is reported through the callback rather than as an exception, using the
            // response's Success and Error values.
            request.Callback(new CallbackResult(response.Success, response.Error));
        }
    }
}
