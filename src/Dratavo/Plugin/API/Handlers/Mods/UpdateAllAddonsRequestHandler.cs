/*
 * Handles an update-all-addons request for one game instance by awaiting the installed-mods
 * service's UpdateAllModsAsync and relaying its success flag, error text and error code in one
 * callback. It takes the plain request executor, whereas the Project handler of the same name
 * takes the exclusive one.
 */
using Dratavo.AppService.Mods;
using Dratavo.Plugin.API.Requests.Mods;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;
using Dratavo.Radium.Addons.Models;

namespace Dratavo.Plugin.API.Handlers.Mods
{
    internal class UpdateAllAddonsRequestHandler : AsyncApiRequestHandlerBase<UpdateAllAddonsRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public UpdateAllAddonsRequestHandler(IRequestExecutor requestExecutor, IInitializationService initializationService, IInstalledModsAppService installedModsAppService)
            : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override async Task HandleRequest(UpdateAllAddonsRequest request, CancellationToken cancellationToken)
        {
            // Updates every mod in the instance in one call; the result's error code is wrapped in
            // AddonTaskResult instead of being stringified.
            var updateResult = await _installedModsAppService.UpdateAllModsAsync(request.GameInstanceID);

            // If UpdateAllModsAsync throws, the await rethrows before this line and the client
            // gets no callback from here.
            request.Callback(new CallbackResult<AddonTaskResult>(updateResult.Success, updateResult.Error, new AddonTaskResult(updateResult.ErrorCode)));
        }
    }
}
