/*
 * Removes several projects from a modpack in one call and returns the per-project responses
 * produced by the installed-mods service.
 */
using Dratavo.AppService.Mods;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Events;
using Dratavo.Plugin.Request;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class RemoveProjectFromModpackRequestHandler : AsyncApiRequestHandlerBase<RemoveProjectFromModpackRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public RemoveProjectFromModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IInstalledModsAppService installedModsAppService, IInitializationService initializationService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override Task HandleRequest(RemoveProjectFromModpackRequest request, CancellationToken cancellationToken)
        {
            // This runs synchronously, so if the service throws, no callback is made and the
            // exception leaves HandleRequest directly.
            var result = _installedModsAppService.RemoveProjectsFromModpack(request.ModpackId, request.ProjectIds);

            // The outer result is always marked successful, and per-project outcomes travel in the
            // data array, which ToArray builds from the returned sequence.
            request.Callback(new CallbackResult<RemoveProjectsFromModpackResponse[]>(true) { data = result.ToArray() });

            return Task.CompletedTask;
        }
    }
}
