/*
 * Changes a modpack profile's image, name and content-management setting by handing the request
 * values to the modpack app service, then reports success through the callback.
 */
using Dratavo.AppService.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;
using Client = FenlaLia;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
	internal class ChangeProfileOptionsRequestHandler : AsyncApiRequestHandlerBase<ChangeProfileOptionsRequest>
	{
		private readonly IModpacksAppService _modpackAppService;

		public ChangeProfileOptionsRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IModpacksAppService modpackAppService) : base(requestExecutor, initializationService, true)
		{
			_modpackAppService = modpackAppService;
		}

		protected override Task HandleRequest(ChangeProfileOptionsRequest request, CancellationToken cancellationToken)
		{
			// AllowContentManagement is a nullable bool and is passed on unchanged, so a null
			// value reaches the service as is.
			_modpackAppService.ChangeProfileOptions(request.ModpackId, request.ImagePath, request.ModpackName, request.AllowContentManagement);

			request.Callback(new Client.Contract.CallbackResult(true, "", ""));
			return Task.CompletedTask;
		}
	}
}
