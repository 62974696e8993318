/*
 * Adds one project file to a modpack through the installed-mods service and turns the service's
 * response into the caller's callback result.
 */
using Dratavo.AppService.Mods;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Events;
using Dratavo.Plugin.Request;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class InstallProjectToModpackRequestHandler : AsyncApiRequestHandlerBase<InstallProjectToModpackRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public InstallProjectToModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IInstalledModsAppService installedModsAppService, IInitializationService initializationService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override async Task HandleRequest(InstallProjectToModpackRequest request, CancellationToken cancellationToken)
        {
            // ModId and FileId are passed as the ints received, with no checks in this handler.
            CommonAddonResponse response = await _installedModsAppService.InstallProjectToModpackAsync(request.ModpackId, request.ModId, request.FileId, request.InstallSource);

            // A response carries the service's success flag and error, while a null response is
            // treated as success, so the callback is always invoked once the await completes
            // without an exception.
            if (response != null)
                request.Callback(new CallbackResult(response.Success, response.Error));
            else
                request.Callback(new CallbackResult(true));
        }
    }
}
