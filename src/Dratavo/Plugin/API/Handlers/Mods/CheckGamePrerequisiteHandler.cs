/*
 * Checks whether a game instance meets the prerequisites for mods by delegating to the
 * installed-mods service and passing its outcome to the caller's callback.
 */
using Dratavo.AppService.Mods;
using Dratavo.Plugin.API.Requests.Mods;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;

namespace Dratavo.Plugin.API.Handlers.Mods
{
	internal class CheckGamePrerequisiteHandler : AsyncApiRequestHandlerBase<CheckGamePrerequisitesRequest>
	{
		private readonly IInstalledModsAppService _installedModsAppService;

        public CheckGamePrerequisiteHandler(IRequestExecutor requestExecutor, IInstalledModsAppService installedModsAppService, IInitializationService initializationService)
            : base(requestExecutor, initializationService, true)
        {
			_installedModsAppService = installedModsAppService;
        }

        protected override Task HandleRequest(CheckGamePrerequisitesRequest request, CancellationToken cancellationToken)
		{
			var checkResult = _installedModsAppService.CheckGamePrerequisites(request.GameInstanceID);

			// The result's error code travels in string form as the callback's third field; the
			// check itself is synchronous, so a completed task is returned after the callback
			// fires.
			request.Callback(new CallbackResult(checkResult.Success, checkResult.Error, checkResult.ErrorCode.ToString()));

			return Task.CompletedTask;
		}
    }
}
