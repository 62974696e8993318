/*
 * Saves an addon sync backup for one game instance. The request's Guid is wrapped in an
 * AddonSyncSaveBackupRequest and the sync app service call is awaited. The outcome is then
 * reported to the caller through the request's callback.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Sync;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.ModSync;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;

namespace Dratavo.Plugin.API.Handlers.ModSync
{
    internal class SyncSaveBackupRequestHandler : AsyncApiRequestHandlerBase<SyncSaveBackupRequest>
    {
        private readonly IAddonSyncAppService _addonSyncAppService;

        public SyncSaveBackupRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IAddonSyncAppService addonSyncAppService)
            : base(requestExecutor, initializationService, true)
        {
            _addonSyncAppService = addonSyncAppService;
        }

        protected override async Task HandleRequest(SyncSaveBackupRequest request, CancellationToken cancellationToken)
        {
            var result = await _addonSyncAppService.AddonSyncSaveBackupAsync(new AddonSyncSaveBackupRequest
            {
                GameInstanceGuid = request.Guid
            });

            // The service result's Success flag and Error are passed through as they are, so a
            // backup the service reports as failed reaches the caller as an unsuccessful callback
            // result rather than as an exception from this method.
            request.Callback(new CallbackResult(result.Success, result.Error));
        }
    }
}
