using Dratavo.AppService.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;
using Dratavo.Radium.Minecraft.DesktopService.Models;

using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance;

internal class MinecraftGetExportTreeRequestHandler : AsyncApiRequestHandlerBase<MinecraftGetExportTreeRequest>
{
    private readonly IMinecraftAppService _minecraftAppService;

    public MinecraftGetExportTreeRequestHandler(
        IRequestExecutor requestExecutor,
        IInitializationService initializationService,
        IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
    {
        _minecraftAppService = minecraftAppService;
    }

    /// <summary>
    /// The export tree is fully built before the callback, so the client gets the result in one
    /// response.
    /// </summary>
    protected override async Task HandleRequest(MinecraftGetExportTreeRequest request, CancellationToken cancellationToken) {
        MinecraftExportItemModel exportData = await _minecraftAppService.GetExportTreeAsync(request.Guid);
        // The tree is returned as the data of a successful result.
        request.Callback(new CallbackResult<MinecraftExportItemModel>(true, "", "") { data = exportData });
    }    
}
