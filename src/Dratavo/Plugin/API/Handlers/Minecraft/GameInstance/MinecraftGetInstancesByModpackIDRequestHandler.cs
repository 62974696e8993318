/*
 * Returns the Minecraft instances that the app service reports for a modpack ID, sent back to the
 * caller as an array of contract models through the request callback.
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

internal class MinecraftGetInstancesByModpackIDRequestHandler : AsyncApiRequestHandlerBase<MinecraftGetInstancesByModpackIDRequest>
{
    private readonly IMinecraftAppService _minecraftAppService;

    public MinecraftGetInstancesByModpackIDRequestHandler(IExclusiveRequestExecutor requestExecutor,
                                                          IInitializationService initializationService,
                                                          IMinecraftAppService minecraftAppService) : base(
        requestExecutor,
        initializationService)
    {
        _minecraftAppService = minecraftAppService;
    }

    [ExcludeFromPlatform(NativePlatform.Osx, ExclusionReason.AppStoreSandbox)]
    [SupportedOSPlatform(OSPlatformNames.Windows)]
    protected override Task HandleRequest(MinecraftGetInstancesByModpackIDRequest request, CancellationToken cancellationToken)
    {
        // Any lookup or filtering by modpack happens inside the app service. This handler relays
        // whatever array comes back, empty or null, without checking it.
        var result = _minecraftAppService.GetInstancesByModpackId(request.ModpackID);
        // The global:: prefix names the contract model by its full path from the root namespace.
        request.Callback(new CallbackResult<global::FenlaLia.Contract.Modpack.MinecraftInstanceModel[]>(true, "", "")
        {
            data = result
        });

        return Task.CompletedTask;
    }
}
