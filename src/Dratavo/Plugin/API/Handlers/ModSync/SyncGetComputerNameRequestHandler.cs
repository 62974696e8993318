/*
 * Returns the local computer name, read from the addon sync service, to the caller through the
 * request's callback. The whole exchange runs synchronously inside the async handler contract.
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
    internal class SyncGetComputerNameRequestHandler : AsyncApiRequestHandlerBase<SyncGetComputerNameRequest>
    {
        private readonly IAddonSyncAppService _addonSyncAppService;

        public SyncGetComputerNameRequestHandler(
            IExclusiveRequestExecutor requestExecutor, 
            IInitializationService initializationService,
            IAddonSyncAppService addonSyncAppService) : base(requestExecutor, initializationService, true)
        {
            _addonSyncAppService = addonSyncAppService;
        }

        protected override Task HandleRequest(SyncGetComputerNameRequest request, CancellationToken cancellationToken)
        {
            var computerName = _addonSyncAppService.GetComputerName();
            // Success is always reported as true with empty error fields. The name travels in the
            // data property set by the object initializer, not through the constructor.
            request.Callback(new CallbackResult<string>(true, "", "")
            {
                data = computerName
            });

            // Nothing is awaited, so the method is not marked async and returns an
            // already-completed task.
            return Task.CompletedTask;
        }
    }
}
