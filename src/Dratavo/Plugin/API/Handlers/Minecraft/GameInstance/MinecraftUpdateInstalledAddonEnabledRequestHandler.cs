/*
 * Handles a client request to enable or disable one installed addon in a Minecraft game instance
 * by passing the instance ID, mod ID and enabled flag to the Minecraft app service, then reporting
 * success through the request callback.
 */
using Dratavo.AppService.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance;

internal class MinecraftUpdateInstalledAddonEnabledRequestHandler : AsyncApiRequestHandlerBase<MinecraftUpdateInstalledAddonEnabledRequest>
{
    private readonly IMinecraftAppService _minecraftAppService;

    public MinecraftUpdateInstalledAddonEnabledRequestHandler(
        IRequestExecutor requestExecutor,
        IInitializationService initializationService,
        IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
    {
        _minecraftAppService = minecraftAppService;
    }

    /// <summary>
    /// Sets the enabled state of one addon in one instance, then reports success.
    /// </summary>
    protected override Task HandleRequest(MinecraftUpdateInstalledAddonEnabledRequest request, CancellationToken cancellationToken)
    {
        // The call is synchronous, so if it throws, the success callback below is never sent.
        _minecraftAppService.UpdateInstalledAddonEnabled(request.GameInstanceID, request.ModID, request.Enabled);
        request.Callback(new CallbackResult(true, "", ""));
        // Nothing is awaited, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
