/*
 * Answers a request for game instances, either every instance in the repository or only those
 * belonging to one game, mapped to models and passed back through the request's callback.
 */
using System.Linq;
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
    internal class GetGameInstancesByGameRequestHandler : AsyncApiRequestHandlerBase<GetGameInstancesByGameRequest>
    {
        private readonly IGameInstanceRepository _gameInstanceRepository;

        public GetGameInstancesByGameRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IGameInstanceRepository gameInstanceRepository,
            IInitializationService initializationService)
            : base(requestExecutor, initializationService)
        {
            _gameInstanceRepository = gameInstanceRepository;
        }

        protected override Task HandleRequest(GetGameInstancesByGameRequest request, CancellationToken cancellationToken)
        {
            GameInstanceModel[] gameInstanceModels;
            // Only -1 selects every instance; any other value, including 0, is treated as a game
            // id to filter by.
            if (request.GameId == -1) {
                // No game id given, get all game instances
                gameInstanceModels = _gameInstanceRepository.GetAll().ToGameInstanceModels();
            } else {
                // Instances with no Game are dropped before the id comparison; e.g. GameId 5 keeps
                // only instances whose Game.Id is 5.
                gameInstanceModels = _gameInstanceRepository.GetAll().Where(g => g.Game != null && g.Game.Id == request.GameId).ToGameInstanceModels();
            }

            // The callback is marked successful even when no instance matches the filter.
            request.Callback(new CallbackResult<GameInstanceModel[]>(true) { data = gameInstanceModels });

            return Task.CompletedTask;
        }
    }
}
