/*
 * Uninstalls installed projects from a game instance and returns the per-item results. The
 * request's GameInstanceID and InstalledProjectIDs go to IInstalledModsAppService, and the
 * returned UninstallAddonResponse array becomes the callback data.
 */
using Dratavo.AppService.Mods;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.Project;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Plugin.App.Services;

namespace Dratavo.Plugin.API.Handlers.Project
{
    internal class UninstallProjectsRequestHandler : AsyncApiRequestHandlerBase<UninstallProjectsRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public UninstallProjectsRequestHandler(
            IExclusiveRequestExecutor requestExecutor, 
            IInitializationService initializationService,
            IInstalledModsAppService installedModsAppService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override async Task HandleRequest(UninstallProjectsRequest request, CancellationToken cancellationToken)
        {
            // The uninstall is awaited inside the object initializer, so the callback fires only
            // after it completes. The overall flag is always true, and per-project outcomes are
            // carried in the returned array.
            request.Callback(new CallbackResult<Dratavo.Radium.DesktopService.Features.Mods.Contracts.UninstallAddonResponse[]>(true, "", "") 
            { 
                data = await _installedModsAppService.UninstallAsync(request.GameInstanceID, request.InstalledProjectIDs)
            });
        }
    }
}
