/*
 * Starts exporting a Minecraft instance from options the caller sends as untyped data.
 * HandleRequest first turns ExportData into ExportModpackRequestModel through FromJson. If parsing
 * throws anything, the callback gets success false with the exception message, and no export is
 * attempted. After ExportInstance returns, the callback reports success.
 */
using Dratavo.AppService.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance;

internal class MinecraftTaskExportInstanceRequestHandler : AsyncApiRequestHandlerBase<MinecraftTaskExportInstanceRequest>
{
    private readonly IMinecraftAppService _minecraftAppService;

    public MinecraftTaskExportInstanceRequestHandler(
        IRequestExecutor requestExecutor,
        IInitializationService initializationService,
        IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
    {
        _minecraftAppService = minecraftAppService;
    }

    protected override Task HandleRequest(MinecraftTaskExportInstanceRequest request, CancellationToken cancellationToken)
    {
        ExportModpackRequestModel exportOptions = null;
        try
        {
            exportOptions = ExportModpackRequestModel.FromJson(request.ExportData);
        }
        catch (System.Exception e)
        {
            request.Callback(new CallbackResult(false, e.Message, ""));
            return Task.CompletedTask;
        }

        _minecraftAppService.ExportInstance(request.Guid, exportOptions);

        request.Callback(new CallbackResult(true, "", ""));
        return Task.CompletedTask;
    }
}
