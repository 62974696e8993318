/*
 * Lists the modpacks for one game that belong to a given project id. The query is logged and the
 * repository filters by game and project. The mapped models are returned as an array in a
 * successful callback. Everything runs synchronously and a completed task is returned.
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
    internal class GetModpacksByProjectIdRequestHandler : AsyncApiRequestHandlerBase<GetModpacksByProjectIdRequest>
    {
        private readonly ILogger _logger;
        private readonly IModpackInstanceRepository _modpackInstancesRepository;
        private readonly IModpackInstanceMapper _modpackInstanceMapper;

        public GetModpacksByProjectIdRequestHandler(ILogger logger, IExclusiveRequestExecutor requestExecutor, IModpackInstanceRepository modpackInstancesRepository, IModpackInstanceMapper modpackInstanceMapper, IInitializationService initializationService)
            : base(requestExecutor, initializationService, true)
        {
            _logger = logger;
            _modpackInstancesRepository = modpackInstancesRepository;
            _modpackInstanceMapper = modpackInstanceMapper;
        }

        protected override Task HandleRequest(GetModpacksByProjectIdRequest request, CancellationToken cancellationToken)
        {
            _logger.Info($"Getting modpacks for game {request.GameId} and project {request.ProjectId}");

            var modpacks = _modpackInstancesRepository.GetModpacksByProjectId(request.GameId, request.ProjectId);

            // Success does not depend on how many modpacks were found, so the caller reads the
            // array to learn what matched.
            request.Callback(new CallbackResult<ModpackInstanceModel[]>(true)
            {
                data = _modpackInstanceMapper.Map(modpacks).ToArray()
            });
            
            return Task.CompletedTask;
        }
    }
}
