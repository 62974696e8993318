using Dratavo.Plugin.API.Requests.Games;
using Dratavo.Plugin.App.Parts;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;

namespace Dratavo.Plugin.API.Handlers.Games
{
	internal class DetectGameRequestHandler : AsyncApiRequestHandlerBase<DetectGameRequest>
	{
		private readonly GameDetectionWrapper _gameDetectionWrapper;

		public DetectGameRequestHandler(
			IRequestExecutor requestExecutor,
			IInitializationService initializationService,
			GameDetectionWrapper gameDetectionWrapper
		)
			: base(requestExecutor, initializationService, true)
		{
			_gameDetectionWrapper = gameDetectionWrapper;
		}

		protected override Task HandleRequest(DetectGameRequest request, CancellationToken cancellationToken)
		{
			var gameResult = _gameDetectionWrapper.DetectGame(request.GameID, request.Path);

			// Success requires a non-null result whose status is Added; any other status reports
			// failure but still carries the status back.
			var isSuccess = gameResult is not null && gameResult.Status == Radium.Addons.Enumerations.AddGameInstanceStatus.Added;

			// The status name is sent as the error text even on success, so callers read the
			// outcome from the success flag, not from an empty error.
			request.Callback(new CallbackResult<Radium.DesktopService.Features.Mods.Models.AddGameFromPathResult>(isSuccess, "", "")
			{
				error = gameResult.Status.ToString(),
				data = new Radium.DesktopService.Features.Mods.Models.AddGameFromPathResult()
				{
					Status = gameResult.Status,
					GameID = gameResult.GameID,
					GameInstanceGuid = gameResult.GameInstanceGuid
				}
			});

			return Task.CompletedTask;
		}
	}
}
