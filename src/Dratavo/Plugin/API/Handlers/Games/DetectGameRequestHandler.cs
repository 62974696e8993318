/*
 * Answers a game-detection request. It asks GameService to detect an instance for the requested
 * game id and path, flattens the result into status, game type id and instance guid, and reports
 * that back through the request's callback as a DetectGameFromPathResult.
 */
using Dratavo.Plugin.API.Requests.Games;
using Dratavo.Radium.Games;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;

namespace Dratavo.Plugin.API.Handlers.Games
{
	internal class DetectGameRequestHandler : AsyncApiRequestHandlerBase<DetectGameRequest>
	{
		private readonly GameService _gameService;

		public DetectGameRequestHandler(
			IRequestExecutor requestExecutor,
			IInitializationService initializationService,
			GameService gameService
		)
			: base(requestExecutor, initializationService, true)
		{
			_gameService = gameService;
		}

		protected override async Task HandleRequest(DetectGameRequest request, CancellationToken cancellationToken)
		{
			var detected = await _gameService.DetectGameByGameIdAsync(request.GameID, request.Path);
			// When nothing is detected or no instance comes back, GameID falls back to -1 and the
			// guid to null, so even a failed detection still yields a filled-in result.
			var gameResult = new { Status = detected?.Status, GameID = detected?.Instance?.GameTypeID ?? -1, GameInstanceGuid = detected?.Instance?.Guid.ToString() };

			// Success requires a non-null result whose status is Successful; any other status reports
			// failure but still carries the status back.
			var isSuccess = gameResult is not null && gameResult.Status == Radium.Addons.Enumerations.DetectGameInstanceStatus.Successful;

			request.Callback(new CallbackResult<Radium.DesktopService.Features.Mods.Models.DetectGameFromPathResult>(isSuccess, "", "")
			{
				error = gameResult.Status.ToString(),
				data = new Radium.DesktopService.Features.Mods.Models.DetectGameFromPathResult()
				{
					Status = gameResult.Status,
					GameID = gameResult.GameID,
					GameInstanceGuid = gameResult.GameInstanceGuid
				}
			});
		}
	}
}
