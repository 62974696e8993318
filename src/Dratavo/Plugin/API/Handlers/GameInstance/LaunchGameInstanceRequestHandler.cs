/*
 * Launches one game instance by passing the request's instance id to the launch service and
 * reporting its boolean answer through the request callback. The launch call runs synchronously
 * inside HandleRequest, so the returned task is already complete when the callback fires.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.Games.Launch;
using Dratavo.Plugin.API.Requests.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.GameInstance
{
    internal class LaunchGameInstanceRequestHandler : AsyncApiRequestHandlerBase<LaunchGameInstanceRequest>
    {
        private readonly IGameLaunchService _gameLaunchService;

        public LaunchGameInstanceRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IGameLaunchService gameLaunchService)
            : base(requestExecutor, initializationService)
        {
            _gameLaunchService = gameLaunchService;
        }

        /// <summary>
        /// The launch service's boolean result becomes the callback's success flag, with no error
        /// message attached.
        /// </summary>
        protected override Task HandleRequest(LaunchGameInstanceRequest request, CancellationToken cancellationToken)
        {
            // The instance id is forwarded as it stands; looking it up and deciding success are
            // left to the launch service.
            var result = _gameLaunchService.LaunchGame(request.GameInstanceID);
            request.Callback(new CallbackResult(result));

            return Task.CompletedTask;
        }
    }
}
