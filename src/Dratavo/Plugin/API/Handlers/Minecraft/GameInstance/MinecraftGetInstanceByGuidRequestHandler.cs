/*
 * Looks up one game instance by GUID in the instance repository and maps it to the contract model
 * that is returned through the request callback. The repository and the mapper are injected once,
 * and this handler uses them only along this one lookup path.
 */
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Games.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium.Games.Instance;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance;

internal class MinecraftGetInstanceByGuidRequestHandler : AsyncApiRequestHandlerBase<MinecraftGetInstanceByGuidRequest>
{
    private readonly IGameInstanceRepository _gameInstanceRepository;
    private readonly IMinecraftInstanceMapper _minecraftInstanceMapper;

    public MinecraftGetInstanceByGuidRequestHandler(IExclusiveRequestExecutor requestExecutor,
                                                    IInitializationService initializationService,
                                                    IGameInstanceRepository gameInstanceRepository,
                                                    IMinecraftInstanceMapper minecraftInstanceMapper) : base(
        requestExecutor,
        initializationService)
    {
        _gameInstanceRepository = gameInstanceRepository;
        _minecraftInstanceMapper = minecraftInstanceMapper;
    }

    [ExcludeFromPlatform(NativePlatform.Osx, ExclusionReason.AppStoreSandbox)]
    [SupportedOSPlatform(OSPlatformNames.Windows)]
    protected override Task HandleRequest(MinecraftGetInstanceByGuidRequest request, CancellationToken cancellationToken)
    {
        // Starts as null so that a GUID with no stored instance still produces a reply.
        MinecraftInstanceModel? result = null;
        // The mapper runs only when TryGet succeeds, so it is never handed a missing instance.
        if (_gameInstanceRepository.TryGet(request.Guid, out MinecraftGameInstance? instance))
        {
            result = _minecraftInstanceMapper.Map(instance);
        }

        // A missing instance is not reported as an error: the flag is still true and data is left
        // null, so callers must check data rather than the flag.
        request.Callback(new CallbackResult<MinecraftInstanceModel>(true, "", "")
        {
            data = result
        });

        return Task.CompletedTask;
    }
}
