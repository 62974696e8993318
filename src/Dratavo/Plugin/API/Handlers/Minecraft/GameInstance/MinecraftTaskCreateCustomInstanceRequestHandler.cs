/*
 * Creates a custom game instance from a client request: the untyped payload is parsed into a
 * create model, the app service builds the instance, and its Guid is returned through the request
 * callback.
 */
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using FenlaLia.Contract.Minecraft;
using FenlaLia.Contract.Modpack;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance
{
	internal class MinecraftTaskCreateCustomInstanceRequestHandler : AsyncApiRequestHandlerBase<MinecraftTaskCreateCustomInstanceRequest>
	{
		private readonly IMinecraftAppService _minecraftAppService;

		public MinecraftTaskCreateCustomInstanceRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
		{
			_minecraftAppService = minecraftAppService;
		}

		protected override async Task HandleRequest(MinecraftTaskCreateCustomInstanceRequest request, CancellationToken cancellationToken)
		{
			// DataObj arrives untyped and is converted through FromJson before use; any exception
			// from that call leaves this method before the instance is created.
			var data = BaseServiceRequest<CreateModpackRequestModel>.FromJson(request.DataObj);

			var guid = await _minecraftAppService.CreateCustomInstanceAsync(data);

			// The new Guid is sent as text in the result's data field.
			request.Callback(new CallbackResult<string>(true, "", "")
			{
				data = guid.ToString()
			});
		}
	}
}
