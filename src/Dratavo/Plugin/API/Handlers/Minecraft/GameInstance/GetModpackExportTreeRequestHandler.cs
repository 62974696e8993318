/*
 * Fetches a modpack's export tree by the request's id and returns it to the caller. HandleRequest
 * awaits the modpacks app service and places the result in the callback's data field. The success
 * flag is always true here, so whatever the service returns, including null, is sent as a
 * successful result. An exception from the service skips the callback.
 */
using Dratavo.AppService.Modpacks;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;
using Dratavo.Radium.Modpacks.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance;

internal class GetModpackExportTreeRequestHandler : AsyncApiRequestHandlerBase<GetModpackExportTreeRequest>
{
    private readonly IModpacksAppService _modpacksAppService;

    public GetModpackExportTreeRequestHandler(
        IRequestExecutor requestExecutor,
        IInitializationService initializationService,
        IModpacksAppService modpacksAppService) : base(requestExecutor, initializationService, true)
    {
        _modpacksAppService = modpacksAppService;
    }

    protected override async Task HandleRequest(GetModpackExportTreeRequest request, CancellationToken cancellationToken)
    {
        ExportModpackItemModel exportData = await _modpacksAppService.GetExportTreeAsync(request.Id);
        request.Callback(new CallbackResult<ExportModpackItemModel>(true, "", "") { data = exportData });
    }
}
