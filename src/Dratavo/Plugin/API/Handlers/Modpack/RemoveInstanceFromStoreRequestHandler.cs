/*
 * Removes a modpack instance from the store. The modpack id is read directly from the request
 * rather than from JSON args, and the service's boolean result is passed back unchanged through a
 * typed callback.
 */
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.Request;
using FenlaLia.Contract;
using Dratavo.Domain.Modpacks;
using System.Threading.Tasks;
using System.Threading;


namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class RemoveInstanceFromStoreRequestHandler : AsyncApiRequestHandlerBase<RemoveInstanceFromStoreRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public RemoveInstanceFromStoreRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService
        ) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(RemoveInstanceFromStoreRequest request, CancellationToken cancellationToken)
        {
            // A false result from the service arrives as the callback payload, not as an
            // exception.
            bool result = await _modpackInstanceService.RemoveInstanceFromStoreAsync(request.ModpackId);

            request.Callback(new CallbackResult<bool>(result));
        }
    }
}
