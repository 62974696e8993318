/*
 * Installs one file of a mod into a game instance. The optional Extra payload is parsed as project
 * extra info, then the installed-mods service performs the install, and its success flag and error
 * text go back through the callback.
 */
using Dratavo.AppService.Mods;
using Dratavo.Plugin.API.Requests.Mods;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;
using Dratavo.Radium.Addons;
using Newtonsoft.Json;

namespace Dratavo.Plugin.API.Handlers.Mods
{
	internal class InstallModRequestHandler : AsyncApiRequestHandlerBase<InstallModRequest>
	{
		private readonly IInstalledModsAppService _installedModsAppService;

		public InstallModRequestHandler(
			IRequestExecutor requestExecutor,
			IInstalledModsAppService installedModsAppService,
			IInitializationService initializationService
		)
			: base(requestExecutor, initializationService, true)
		{
			_installedModsAppService = installedModsAppService;
		}

		protected override async Task HandleRequest(InstallModRequest request, CancellationToken cancellationToken)
		{
			ProjectExtraInfo? projectExtraInfo = null;
			if (request.Extra is not null)
			{
				// Extra is turned into text with ToString and parsed as JSON, so malformed text
				// throws here before any install begins.
				projectExtraInfo = JsonConvert.DeserializeObject<ProjectExtraInfo>(request.Extra.ToString()!)!;
			}

			var installModResult = await _installedModsAppService.InstallModAsync(request.GameInstanceID, request.ModID, request.FileID, request.InstallSource);
			request.Callback(new CallbackResult(installModResult.Success, installModResult.Error, ""));
		}
	}
}
