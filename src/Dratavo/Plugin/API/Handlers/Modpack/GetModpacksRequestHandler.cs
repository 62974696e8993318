/*
 * Returns the modpacks that the repository holds for a game id, after logging the request. They
 * come back as an array of mapped ModpackInstanceModel objects in a successful callback. The work
 * is synchronous and a completed task is returned.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Modpack;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class GetModpacksRequestHandler : AsyncApiRequestHandlerBase<GetModpacksRequest>
    {
        private readonly ILogger _logger;
        private readonly IModpackInstanceRepository _modpackInstancesRepository;
        private readonly IModpackInstanceMapper _modpackInstanceMapper;

        public GetModpacksRequestHandler(ILogger logger, IExclusiveRequestExecutor requestExecutor, IModpackInstanceRepository modpackInstancesRepository, IModpackInstanceMapper modpackInstanceMapper, IInitializationService initializationService)
            : base(requestExecutor, initializationService, true)
        {
            _logger = logger;
            _modpackInstancesRepository = modpackInstancesRepository;
            _modpackInstanceMapper = modpackInstanceMapper;
        }

        protected override Task HandleRequest(GetModpacksRequest request, CancellationToken cancellationToken)
        {
            _logger.Info($"Getting modpacks for game {request.GameId}");

            // No project filter is applied here. Which modpacks belong to the game is decided by
            // the repository.
            var modpacks = _modpackInstancesRepository.GetModpacks(request.GameId);

            // The callback reports success whether or not any modpacks were found, and the mapped
            // sequence is turned into an array before it is sent.
            request.Callback(new CallbackResult<ModpackInstanceModel[]>(true)
            {
                data = _modpackInstanceMapper.Map(modpacks).ToArray()
            });
            
            return Task.CompletedTask;
        }
    }
}
