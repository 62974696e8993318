/*
 * Handles an uninstall request by asking the installed-mods service to remove the listed mods from
 * one game instance and returning the per-mod responses through the request's callback. The work
 * runs synchronously, and the handler hands back an already completed task.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Mods;
using Dratavo.Common;
using Dratavo.Plugin.API.Requests.Mods;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;

namespace Dratavo.Plugin.API.Handlers.Mods
{
    internal class UninstallAddonRequestHandler : AsyncApiRequestHandlerBase<UninstallAddonsRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;
        
        public UninstallAddonRequestHandler(
            IRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IInstalledModsAppService installedModsAppService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }
        
        protected override Task HandleRequest(UninstallAddonsRequest request, CancellationToken cancellationToken)
        {
            var uninstallResponses = _installedModsAppService.UninstallMods(request.GameInstanceID, request.InstalledModsIDs);
            
            // The result is always flagged successful here; whether each mod was removed is
            // carried only in the response array.
            request.Callback(new CallbackResult<UninstallAddonResponse[]>(true)
            {
                data = uninstallResponses.ToArray()
            });
            
            return Task.CompletedTask;
        }
    }
}
