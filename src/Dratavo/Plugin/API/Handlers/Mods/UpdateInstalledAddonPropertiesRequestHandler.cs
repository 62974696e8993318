/*
 * Applies a change to an installed addon's properties. The request's property text is parsed into
 * an UpdateInstalledAddonPropertiesChange for the given instance and addon, only a successfully
 * parsed change is passed to the installed-mods service, and the service's outcome is reported
 * through the callback.
 */
using System;
using Dratavo.AppService.Mods;
using Dratavo.Plugin.API.Requests.Mods;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;

namespace Dratavo.Plugin.API.Handlers.Mods
{
	internal class UpdateInstalledAddonPropertiesRequestHandler : AsyncApiRequestHandlerBase<UpdateInstalledAddonPropertiesRequest>
	{
		private readonly IInstalledModsAppService _installedModsAppService;

		public UpdateInstalledAddonPropertiesRequestHandler(IRequestExecutor requestExecutor, IInstalledModsAppService installedModsAppService, IInitializationService initializationService)
            : base(requestExecutor, initializationService, true)
		{
			_installedModsAppService = installedModsAppService;
		}

		protected override Task HandleRequest(UpdateInstalledAddonPropertiesRequest request, CancellationToken cancellationToken)
		{
			UpdateInstalledAddonPropertiesChange? updateChange = null;

			try
			{
				updateChange = UpdateInstalledAddonPropertiesChange.FromJson(request.Properties, request.GameInstanceID, request.AddonID);
			}
			catch (Exception e)
			{
				request.Callback(new CallbackResult(false, e.Message, ""));
				return Task.CompletedTask;
			}

			var updateResult = _installedModsAppService.UpdateInstalledModProperties(updateChange);

			request.Callback(new CallbackResult(updateResult.Success, updateResult.Error, ""));

			return Task.CompletedTask;
		}
	}
}
