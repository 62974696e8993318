/*
 * Updates one project in a modpack to the given file id through the installed-mods service,
 * mapping the service's response to the caller's callback result.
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
    internal class UpdateProjectInModpackRequestHandler : AsyncApiRequestHandlerBase<UpdateProjectInModpackRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public UpdateProjectInModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IInstalledModsAppService installedModsAppService, IInitializationService initializationService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override async Task HandleRequest(UpdateProjectInModpackRequest request, CancellationToken cancellationToken)
        {
            // The modpack id is a string while the mod and file ids are ints, matching the
            // request's properties.
            CommonAddonResponse response = await _installedModsAppService.UpdateProjectInModpackAsync(request.ModpackId, request.ModId, request.FileId);
            // A null response counts as success; otherwise the response's Success and Error values
            // are reported, so service-level failures reach the caller without an exception.
            if (response != null)
                request.Callback(new CallbackResult(response.Success, response.Error));
            else
                request.Callback(new CallbackResult(true));
        }
    }
}
