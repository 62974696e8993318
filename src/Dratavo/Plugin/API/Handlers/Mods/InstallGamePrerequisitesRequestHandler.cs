/*
 * Starts installation of a game's prerequisites for the instance guid and game id in the request,
 * then acknowledges the request through the callback.
 */
using Dratavo.AppService.GamePrerequisites;
using Dratavo.Plugin.API.Requests.Mods;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;

namespace Dratavo.Plugin.API.Handlers.Mods
{
	internal class InstallGamePrerequisitesRequestHandler : AsyncApiRequestHandlerBase<InstallGamePrerequisitesRequest>
	{
		private readonly IGamePrerequisitesAppService _gamePrerequisitesAppService;

		public InstallGamePrerequisitesRequestHandler(IRequestExecutor requestExecutor, IInitializationService initializationService, IGamePrerequisitesAppService gamePrerequisitesAppService)
            : base(requestExecutor, initializationService, true)
		{
			_gamePrerequisitesAppService = gamePrerequisitesAppService;
		}

		protected override Task HandleRequest(InstallGamePrerequisitesRequest request, CancellationToken cancellationToken)
		{
			_gamePrerequisitesAppService.InstallGamePrerequisites(request.Guid, request.GameId);

			// The acknowledgement does not depend on the install call's outcome: it always reports
			// success, with the requested game id cast to int as its data.
			request.Callback(new CallbackResult<object>(true, "", "")
			{
				data = (int)request.GameId,
			});

			return Task.CompletedTask;
		}
	}
}
