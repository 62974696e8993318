/*
 * Updates an installed mod by passing the game instance ID, mod ID and file ID to the
 * installed-mods service and awaiting its result. That result's Success and Error are copied into
 * the CallbackResult, so a failure the service returns reaches the caller through the callback.
 */
using Dratavo.AppService.Mods;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.Mods;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Mods
{
    internal class UpdateModRequestHandler : AsyncApiRequestHandlerBase<UpdateModRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        /// <summary>
        /// The third base argument, true, is verifyAPIInitialization.
        /// </summary>
        public UpdateModRequestHandler(IExclusiveRequestExecutor requestExecutor, IInstalledModsAppService installedModsAppService, IInitializationService initializationService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override async Task HandleRequest(UpdateModRequest request, CancellationToken cancellationToken)
        {
            var result = await _installedModsAppService.UpdateModAsync(request.GameInstanceID, request.ModID, request.FileID);

            request.Callback(new CallbackResult(result.Success, result.Error));
        }
    }
}
