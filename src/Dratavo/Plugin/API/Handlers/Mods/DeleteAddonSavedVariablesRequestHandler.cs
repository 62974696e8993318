/*
 * Deletes the saved variables of one addon in a game instance through the installed-mods service,
 * then passes the service's success flag, error text and error code back through the callback.
 */
using Dratavo.AppService.Mods;
using Dratavo.Plugin.API.Requests.Mods;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;

namespace Dratavo.Plugin.API.Handlers.Mods
{
	internal class DeleteAddonSavedVariablesRequestHandler : AsyncApiRequestHandlerBase<DeleteAddonSavedVariablesRequest>
	{
		private readonly IInstalledModsAppService _installedModsAppService;

        public DeleteAddonSavedVariablesRequestHandler(
			IRequestExecutor requestExecutor,
			IInitializationService initializationService,
			IInstalledModsAppService installedModsAppService
		)
			: base(requestExecutor, initializationService, true)
		{
			_installedModsAppService = installedModsAppService;
		}

		protected override Task HandleRequest(DeleteAddonSavedVariablesRequest request, CancellationToken cancellationToken)
		{
			var deleteResult = _installedModsAppService.DeleteSavedVariables(request.GameInstanceID, request.AddonID);

			// Unlike the install and property-update handlers, this one forwards the error code as
			// a string instead of leaving that field empty.
			request.Callback(new CallbackResult(deleteResult.Success, deleteResult.Error, deleteResult.ErrorCode.ToString()));

			return Task.CompletedTask;
		}
	}
}
