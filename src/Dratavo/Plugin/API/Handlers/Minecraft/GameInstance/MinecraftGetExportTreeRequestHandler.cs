/*
 * Fetches the export tree of a Minecraft instance from the modpacks export service. The game id is
 * fixed to Minecraft and the instance is picked by the request's guid. The tree is sent back as
 * callback data with success set to true once the awaited call returns.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;

using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance;

internal class MinecraftGetExportTreeRequestHandler : AsyncApiRequestHandlerBase<MinecraftGetExportTreeRequest>
{
    private readonly IModpacksExportService _modpacksExportService;

    public MinecraftGetExportTreeRequestHandler(
        IRequestExecutor requestExecutor,
        IInitializationService initializationService,
        IModpacksExportService modpacksExportService) : base(requestExecutor, initializationService, true)
    {
        _modpacksExportService = modpacksExportService;
    }

    protected override async Task HandleRequest(MinecraftGetExportTreeRequest request, CancellationToken cancellationToken) {
        // GameId.Minecraft is an enum, so it is cast to the int the export service takes.
        ExportModpackItem exportData = await _modpacksExportService.GetExportTreeAsync((int)GameId.Minecraft, request.Guid);
        request.Callback(new CallbackResult<ExportModpackItem>(true, "", "") { data = exportData });
    }    
}
