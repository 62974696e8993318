/*
 * Three handlers front GameService's game detection: one stops a running scan, one detects a
 * single game at a given path, and one starts detection across storage drives. The path handler
 * awaits detection and returns its status, game id and instance guid; the other two only start or
 * stop work and report success at once. Request payloads arrive as JSON objects that are parsed
 * here before GameService is called.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Radium.Games;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using FenlaLia.Contract;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.Games;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Games
{
    internal class CancelDetectGamesRequestHandler : AsyncApiRequestHandlerBase<CancelDetectGamesRequest>
    {
        private readonly GameService _gameManager;

        public CancelDetectGamesRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            GameService gameManager)
            : base(requestExecutor, initializationService)
        {
            _gameManager = gameManager;
        }

        protected override Task HandleRequest(CancelDetectGamesRequest request, CancellationToken cancellationToken)
        {
            // Nothing is checked after StopScan; the callback below reports success either way.
            _gameManager.StopScan();

            request.Callback(new CallbackResult(true));

            return Task.CompletedTask;
        }
    }

    internal class DetectGameFromPathRequestHandler : AsyncApiRequestHandlerBase<DetectGameFromPathRequest>
    {
        private readonly GameService _gameManager;

        public DetectGameFromPathRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            GameService gameManager)
            : base(requestExecutor, initializationService)
        {
            _gameManager = gameManager;
        }

        /// <summary>
        /// Success is true only for a Successful status; the error text is the status name, including
        /// on success.
        /// </summary>
        protected override async Task HandleRequest(DetectGameFromPathRequest request, CancellationToken cancellationToken)
        {
            var result = await DetectGameAsync(request);
            // The object initializer runs after the constructor, so the success value set inside
            // it replaces the true passed in.
            request.Callback(new CallbackResult<DetectGameFromPathResult>(true)
            {
                success = result?.Status == Dratavo.Radium.Addons.Enumerations.DetectGameInstanceStatus.Successful,
                error = result?.Status.ToString(),
                data = new DetectGameFromPathResult()
                {
                    Status = result.Status,
                    GameID = result.GameID,
                    GameInstanceGuid = result.GameInstanceGuid
                }});
        }

        /// <summary>
        /// Turns the request's JSON into detection data, runs detection, and flattens the result
        /// into the shape sent back to the caller.
        /// </summary>
        private async Task<DetectGameFromPathResult> DetectGameAsync(DetectGameFromPathRequest request)
        {
            var data = global::FenlaLia.Contract.Minecraft.DetectGameRequestData.FromJson(request.DataObj);

            DetectGameInstanceResult result;
            // A non-null, non-zero GameId picks detection for that specific game; null or 0 falls
            // back to detecting whatever game is at the path.
            if (data.GameId != null && data.GameId != 0)
            {
                result = await _gameManager.DetectGameByGameIdAsync((int)data.GameId, data.Path);
            }
            else
            {
                result = await _gameManager.DetectGameAsync(data.Path);
            }

            // A missing result or instance leaves Status null, GameID -1 and GameInstanceGuid
            // null; e.g. a detection that found no instance returns GameID -1.
            return new DetectGameFromPathResult()
            {
                Status = result?.Status,
                GameID = result?.Instance?.GameTypeID ?? -1,
                GameInstanceGuid = result?.Instance?.Guid.ToString(),
            };
        }
    }

    internal class DetectGamesRequestHandler : AsyncApiRequestHandlerBase<DetectGamesRequest>
    {
        private readonly ILogger _logger;
        private readonly GameService _gameService;

        public DetectGamesRequestHandler(
            ILogger logger,
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            GameService gameService)
            : base(requestExecutor, initializationService)
        {
            _logger = logger;
            _gameService = gameService;
        }

        protected override Task HandleRequest(DetectGamesRequest request, CancellationToken cancellationToken)
        {
            var storageDrives = ParseStorageDrives(request.StorageDrivesJson);
            // The callback fires as soon as DetectGames returns and always carries true, whatever
            // detection later finds.
            _gameService.DetectGames(request.IsComprehensive, storageDrives);
            request.Callback(new CallbackResult<bool>(true)
            {
                data = true
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Converts the JSON payload into drive models for DetectGames.
        /// </summary>
        private StorageDriveModel[] ParseStorageDrives(object json)
        {
            try
            {
                var storageDrives = Dratavo.Radium.DesktopService.Features.Mods.Builders.StorageDrives.FromJson(json);
                return storageDrives.storageDrives;
            }
            catch (Exception exception)
            {
                // Any parse exception is logged and turned into null, so a bad payload still lets
                // detection start, with null drives passed on to GameService.
                _logger.Error("Failed to parse storage drives", exception);
                return null;
            }
        }
    }
}
