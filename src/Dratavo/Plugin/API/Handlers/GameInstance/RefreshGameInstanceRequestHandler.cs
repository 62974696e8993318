/*
 * Starts a smart scan of one game instance, found by the request's id, and reports success
 * straight away without waiting for the scan.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Radium.Games.Instance;
using FenlaLia.Contract;
using Dratavo.Domain.Games.Instance;
using Dratavo.Plugin.API.Requests.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.GameInstance
{
    internal class RefreshGameInstanceRequestHandler : AsyncApiRequestHandlerBase<RefreshGameInstanceRequest>
    {
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IGameInstanceScanService _gameInstanceScanService;

        public RefreshGameInstanceRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IGameInstanceRepository gameInstanceRepository,
            IGameInstanceScanService gameInstanceScanService,
            IInitializationService initializationService)
            : base(requestExecutor, initializationService)
        {
            _gameInstanceRepository = gameInstanceRepository;
            _gameInstanceScanService = gameInstanceScanService;
        }

        protected override Task HandleRequest(RefreshGameInstanceRequest request, CancellationToken cancellationToken)
        {
            // Get is used rather than TryGet, so an unknown id is handled by the repository's Get
            // and not checked here.
            var gameInstance = _gameInstanceRepository.Get(request.GameInstanceID);
            // The returned task is not awaited, so the callback below fires before the scan
            // completes and its outcome is not reported here; these options differ from the full
            // scan's (false, true, false).
            _gameInstanceScanService.RunSmartScanAsync(gameInstance.Guid, new GameInstanceScanOptions(false, false, true));
            request.Callback(new CallbackResult(true));
            return Task.CompletedTask;
        }
    }
}
