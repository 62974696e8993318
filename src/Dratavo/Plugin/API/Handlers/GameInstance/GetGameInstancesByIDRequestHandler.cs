/*
 * Looks up the game instances named by the request's IDs and returns them as models through the
 * request's callback.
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
    internal class GetGameInstancesByIDRequestHandler : AsyncApiRequestHandlerBase<GetGameInstancesByIDRequest>
    {
        private readonly IGameInstanceRepository _gameInstanceRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetGameInstancesByIDRequestHandler" /> class.
        /// </summary>
        public GetGameInstancesByIDRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IGameInstanceRepository gameInstanceRepository,
            IInitializationService initializationService)
            : base(requestExecutor, initializationService)
        {
            _gameInstanceRepository = gameInstanceRepository;
        }

        protected override Task HandleRequest(GetGameInstancesByIDRequest request, CancellationToken cancellationToken)
        {
            // The whole ID collection goes to GetIfExists in one call, so how IDs the repository
            // doesn't hold are treated is decided there, not in this handler.
            var gameInstances = _gameInstanceRepository.GetIfExists(request.IDs);

            // Success is reported as true however many instances were found, including none.
            request.Callback(new CallbackResult<GameInstanceModel[]>(true) { data = gameInstances.ToGameInstanceModels() });

            return Task.CompletedTask;
        }
    }
}
