/*
 * Answers a request for all game instances by reading the whole repository, mapping each entry to
 * a GameInstanceModel and passing the array to the request's callback. The work runs synchronously
 * inside HandleRequest, and the returned task is already complete once the callback has fired.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Radium.Games.Instance;
using FenlaLia.Contract;
using FenlaLia.Contract.Games;
using Dratavo.Plugin.API.Requests.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Mappers.Extensions;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.GameInstance
{
    /// <summary>
    /// The executor and initialization service go only to the base class; this handler keeps just
    /// the repository.
    /// </summary>
    internal class GetGameInstancesRequestHandler : AsyncApiRequestHandlerBase<GetGameInstancesRequest>
    {
        private readonly IGameInstanceRepository _gameInstanceRepository;

        public GetGameInstancesRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IGameInstanceRepository gameInstanceRepository,
            IInitializationService initializationService)
            : base(requestExecutor, initializationService)
        {
            _gameInstanceRepository = gameInstanceRepository;
        }

        /// <summary>
        /// Returns every known game instance with no filtering, and always reports success.
        /// </summary>
        protected override Task HandleRequest(GetGameInstancesRequest request, CancellationToken cancellationToken)
        {
            // Unlike the by-game handler, no filter runs here, so instances whose game is null are
            // included too.
            var gameInstanceModels = _gameInstanceRepository.GetAll().ToGameInstanceModels();
            request.Callback(new CallbackResult<GameInstanceModel[]>(true) { data = gameInstanceModels });

            return Task.CompletedTask;
        }
    }
}
