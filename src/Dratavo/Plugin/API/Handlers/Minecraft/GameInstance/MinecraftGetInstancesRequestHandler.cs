/*
 * Lists all stored game instances, keeps only the Minecraft ones and maps them to contract models
 * for the callback. Data moves from the repository through a type filter and the mapper into an
 * array. The logger only records that the request ran.
 */
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Games.Minecraft;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium.Games.Instance;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance;

internal class MinecraftGetInstancesRequestHandler : AsyncApiRequestHandlerBase<MinecraftGetInstancesRequest>
{
    private readonly ILogger _logger;
    private readonly IMinecraftInstanceMapper _minecraftInstanceMapper;
    private readonly IGameInstanceRepository _gameInstanceRepository;

    public MinecraftGetInstancesRequestHandler(ILogger logger,
                                               IExclusiveRequestExecutor requestExecutor,
                                               IInitializationService initializationService,
                                               IMinecraftInstanceMapper minecraftInstanceMapper,
                                               IGameInstanceRepository gameInstanceRepository) : base(
        requestExecutor,
        initializationService)
    {
        _logger = logger;
        _minecraftInstanceMapper = minecraftInstanceMapper;
        _gameInstanceRepository = gameInstanceRepository;
    }

    [ExcludeFromPlatform(NativePlatform.Osx, ExclusionReason.AppStoreSandbox)]
    [SupportedOSPlatform(OSPlatformNames.Windows)]
    protected override Task HandleRequest(MinecraftGetInstancesRequest request, CancellationToken cancellationToken)
    {
        // The log text is fixed and includes nothing from the request.
        _logger.Info("Getting modpacks for game 432");

        // OfType drops instances of other game types, so a repository holding three Minecraft
        // instances and two others yields a three-element array.
        var result = _minecraftInstanceMapper.Map(_gameInstanceRepository.GetAll()
                                                                         .OfType<MinecraftGameInstance>())
                                             ?.ToArray();
        request.Callback(new CallbackResult<MinecraftInstanceModel[]>(true, "", "")
        {
            data = result
        });

        return Task.CompletedTask;
    }
}
