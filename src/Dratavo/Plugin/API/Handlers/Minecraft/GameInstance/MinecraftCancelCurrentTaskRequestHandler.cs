/*
 * Cancels whatever task is running on one game instance: the request's GameInstanceID goes
 * straight to the Minecraft app service, and the caller is then told the request succeeded. The
 * request executor and initialization service are only handed on to the base handler.
 */
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance;

internal class MinecraftCancelCurrentTaskRequestHandler : AsyncApiRequestHandlerBase<MinecraftCancelCurrentTaskRequest>
{
    private readonly IMinecraftAppService _minecraftAppService;

    public MinecraftCancelCurrentTaskRequestHandler(IExclusiveRequestExecutor requestExecutor,
                                                    IInitializationService initializationService,
                                                    IMinecraftAppService minecraftAppService) : base(
        requestExecutor,
        initializationService)
    {
        _minecraftAppService = minecraftAppService;
    }

    [ExcludeFromPlatform(NativePlatform.Osx, ExclusionReason.AppStoreSandbox)]
    [SupportedOSPlatform(OSPlatformNames.Windows)]
    protected override Task HandleRequest(MinecraftCancelCurrentTaskRequest request, CancellationToken cancellationToken)
    {
        // The success callback below is sent only after CancelCurrentInstanceTask returns, so an
        // exception thrown here means no callback is sent from this method.
        _minecraftAppService.CancelCurrentInstanceTask(request.GameInstanceID);
        request.Callback(new CallbackResult(true, "", ""));

        return Task.CompletedTask;
    }
}
