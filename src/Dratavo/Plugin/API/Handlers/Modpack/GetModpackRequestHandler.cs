/*
 * Looks up a game instance or a modpack by the single id in the request and returns both as mapped
 * models, with at most one of them filled. The game instance repository is checked first for a
 * Minecraft instance. The modpack repository is queried only when no instance is found. The
 * callback is successful even when neither lookup finds anything, and then both fields are null.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using Dratavo.AppService.Modpack;
using FenlaLia.Contract;
using Dratavo.Domain.Modpacks;
using Dratavo.Games.Minecraft;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium.Games.Instance;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class GetModpackRequestHandler : AsyncApiRequestHandlerBase<GetModpackRequest>
    {
        private readonly IModpackInstanceRepository _modpackInstancesRepository;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IModpackInstanceMapper _modpackInstanceMapper;
        private readonly IMinecraftInstanceMapper _minecraftInstanceMapper;

        public GetModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IModpackInstanceRepository modpackInstancesRepository, IGameInstanceRepository gameInstanceRepository, IModpackInstanceMapper modpackInstanceMapper, IMinecraftInstanceMapper minecraftInstanceMapper, IInitializationService initializationService)
            : base(requestExecutor, initializationService, true)
        {
            _modpackInstancesRepository = modpackInstancesRepository;
            _gameInstanceRepository = gameInstanceRepository;
            _modpackInstanceMapper = modpackInstanceMapper;
            _minecraftInstanceMapper = minecraftInstanceMapper;
        }

        protected override Task HandleRequest(GetModpackRequest request, CancellationToken cancellationToken)
        {
            ModpackInstance modpackInstance = null;
            MinecraftGameInstance minecraftGameInstance;
            bool instanceNotFound = !_gameInstanceRepository.TryGet<MinecraftGameInstance>(request.ModpackId, out minecraftGameInstance);

            // A found game instance takes precedence, so an id that matches both leaves the
            // modpack field null.
            if(instanceNotFound)
            {
                //If we didn't find an instance, it's a modpack
                modpackInstance = _modpackInstancesRepository.GetModpack(request.ModpackId);
            }         

            // Each field is mapped only when its source is non-null. The caller can therefore tell
            // which kind of object the id named by checking which field is set.
            GetModpackResultModel data = new GetModpackResultModel
            {
                modpack = modpackInstance != null ? _modpackInstanceMapper.Map(modpackInstance) : null,
                instance = minecraftGameInstance != null ? _minecraftInstanceMapper.Map(minecraftGameInstance) : null
            };

            request.Callback(new CallbackResult<GetModpackResultModel>(true)
            {
                data = data
            });

            return Task.CompletedTask;
        }
    }
}
