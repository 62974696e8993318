/*
 * Uninstalls a set of installed mods from a game instance in one call and returns the per-addon
 * responses from the installed-mods service as an array in the callback.
 */
using Dratavo.AppService.Mods;
using Dratavo.Plugin.API.Requests.Mods;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;
using System.Linq;

namespace Dratavo.Plugin.API.Handlers.Mods
{
	internal class UninstallAddonsRequestHandler : AsyncApiRequestHandlerBase<UninstallAddonsRequest>
	{
		private readonly IInstalledModsAppService _installedModsAppService;

		public UninstallAddonsRequestHandler(IRequestExecutor requestExecutor, IInitializationService initializationService, IInstalledModsAppService installedModsAppService)
            : base(requestExecutor, initializationService, true)
        {
			_installedModsAppService = installedModsAppService;
		}

		protected override async Task HandleRequest(UninstallAddonsRequest request, CancellationToken cancellationToken)
		{
			var uninstallMods = await _installedModsAppService.UninstallAsync(request.GameInstanceID, request.InstalledModsIDs);

			// The top-level result is always success; the sequence from UninstallAsync is
			// materialized with ToArray and sent as is.
			request.Callback(new CallbackResult<Radium.DesktopService.Features.Mods.Contracts.UninstallAddonResponse[]>(true, "", "")
			{
				data = uninstallMods.ToArray()
			});
		}
	}
}
