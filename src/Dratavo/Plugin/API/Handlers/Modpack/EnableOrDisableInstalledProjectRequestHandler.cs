/*
 * Turns an installed project in a modpack on or off. The game id, modpack id, project id and
 * enabled flag are passed unchanged to the modpacks app service. Success is reported through the
 * callback once that call returns. If the call throws, no callback is sent from here.
 */
using Dratavo.AppService.Modpacks;

using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;

using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack;

internal class EnableOrDisableInstalledProjectRequestHandler : AsyncApiRequestHandlerBase<EnableOrDisableInstalledProjectRequest>
{
    private readonly IModpacksAppService _modpackAppService;

    public EnableOrDisableInstalledProjectRequestHandler(
        IRequestExecutor requestExecutor,
        IInitializationService initializationService,
        IModpacksAppService modpackAppService)
        : base(requestExecutor, initializationService, true)
    {
        _modpackAppService = modpackAppService;
    }

    protected override Task HandleRequest(EnableOrDisableInstalledProjectRequest request, CancellationToken cancellationToken)
    {
        _modpackAppService.EnableOrDisableProject(request.GameId, request.ModpackId, request.ProjectId, request.Enabled);
        request.Callback(new CallbackResult(true, "", ""));
        return Task.CompletedTask;
    }
}
