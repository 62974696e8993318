/*
 * Lists the mods installed in a game instance by awaiting the installed-mods service for the
 * instance's models and returning that array as the callback's data.
 */
using Dratavo.AppService.Mods;
using Dratavo.Plugin.API.Requests.Mods;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;

namespace Dratavo.Plugin.API.Handlers.Mods
{
	internal class GetInstalledModsRequestHandler : AsyncApiRequestHandlerBase<GetInstalledModsRequest>
	{
		private readonly IInstalledModsAppService _installedModsAppService;

        public GetInstalledModsRequestHandler(IRequestExecutor requestExecutor, IInstalledModsAppService installedModsAppService, IInitializationService initializationService)
            : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
	    }

		protected override async Task HandleRequest(GetInstalledModsRequest request, CancellationToken cancellationToken)
		{
			var installedMods = await _installedModsAppService.GetAll(request.GameInstanceID);
			// Success is always reported as true once GetAll returns; a failure can only show up
			// as an exception thrown from that call, which then skips this callback.
			request.Callback(new CallbackResult<global::FenlaLia.Contract.Project.InstalledModModel[]>(true, "", "")
			{
				data = installedMods,
			});
		}
	}
}
