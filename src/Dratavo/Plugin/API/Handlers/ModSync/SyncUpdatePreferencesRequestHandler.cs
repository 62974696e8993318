/*
 * Updates addon sync preferences for a game instance. The request's JSON options and instance Guid
 * are parsed into an AddonSyncUpdatePreferencesRequest and handed to the sync app service. The
 * service's result, together with the parsed request as data, is then returned through the
 * callback. The work runs synchronously and an already-completed task is returned.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Sync;
using FenlaLia.Contract;
using FenlaLia.Contract.Mods.Sync;
using Dratavo.Plugin.API.Requests.ModSync;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.ModSync
{
    internal class SyncUpdatePreferencesRequestHandler : AsyncApiRequestHandlerBase<SyncUpdatePreferencesRequest>
    {
        private readonly IAddonSyncAppService _addonSyncAppService;

        public SyncUpdatePreferencesRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IAddonSyncAppService addonSyncAppService)
            : base(requestExecutor, initializationService, true)
        {
            _addonSyncAppService = addonSyncAppService;
        }

        protected override Task HandleRequest(SyncUpdatePreferencesRequest request, CancellationToken cancellationToken)
        {
            AddonSyncUpdatePreferencesRequest preferencesRequest = null;
            // A parse failure ends the request here with an unsuccessful callback carrying the
            // exception message, so the service is never called with a null request.
            try
            {
                preferencesRequest = BaseGameInstanceRequest<AddonSyncUpdatePreferencesRequest>.FromJson(request.Options, request.Guid);
            }
            catch (System.Exception e)
            {
                request.Callback(new CallbackResult(false, e.Message));
                return Task.CompletedTask;
            }

            var result = _addonSyncAppService.AddonSyncUpdatePreferences(preferencesRequest);

            request.Callback(new CallbackResult<object>(result)
            {
                data = preferencesRequest
            });

            return Task.CompletedTask;
        }
    }
}
