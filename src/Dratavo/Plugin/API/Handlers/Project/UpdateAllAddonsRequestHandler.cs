/*
 * Updates every installed mod in a game instance and reports the outcome. The service result's
 * Success and Error become the callback flags. Its ErrorCode is wrapped in an AddonTaskResult sent
 * as the callback data.
 */
using Dratavo.AppService.Mods;
using Dratavo.Plugin.API.Requests.Project;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Plugin.App.Services;
using Client = FenlaLia;

namespace Dratavo.Plugin.API.Handlers.Project
{
    internal class UpdateAllAddonsRequestHandler : AsyncApiRequestHandlerBase<UpdateAllAddonsRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public UpdateAllAddonsRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService, 
            IInstalledModsAppService installedModsAppService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override async Task HandleRequest(UpdateAllAddonsRequest request, CancellationToken cancellationToken)
        {
            var result = await _installedModsAppService.UpdateAllModsAsync(request.GameInstanceID);
            // The error code is sent even when the update succeeds, so the caller receives an
            // AddonTaskResult in every case.
            request.Callback(new Client.Contract.CallbackResult<Radium.Addons.Models.AddonTaskResult>(result.Success, result.Error,
                                                                                     new Radium.Addons.Models.AddonTaskResult(result.ErrorCode)));
        }
    }
}
