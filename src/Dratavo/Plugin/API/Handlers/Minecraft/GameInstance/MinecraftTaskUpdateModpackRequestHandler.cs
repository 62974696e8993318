/*
 * Handles an update-modpack API request by awaiting the Minecraft app service's update with the
 * instance id, target file id and as-new-instance flag, then sending a success callback. The
 * constructor passes the executor, initialization service and a true flag to the base class and
 * keeps the app service.
 */
using Dratavo.AppService.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;
using Client = FenlaLia;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance
{
	internal class MinecraftTaskUpdateModpackRequestHandler : AsyncApiRequestHandlerBase<MinecraftTaskUpdateModpackRequest>
	{
		private readonly IMinecraftAppService _minecraftAppService;

		public MinecraftTaskUpdateModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
		{
			_minecraftAppService = minecraftAppService;
		}

		/// <summary>
		/// The callback waits for the whole update to complete; if it throws, no result is sent.
		/// </summary>
		protected override async Task HandleRequest(MinecraftTaskUpdateModpackRequest request, CancellationToken cancellationToken)
		{
			await _minecraftAppService.UpdateModpackAsync(request.GameInstanceID, request.FileID, request.AsNewInstance);

			// Only success with empty strings is sent; nothing from the update is passed back.
			request.Callback(new Client.Contract.CallbackResult(true, "", ""));
		}
	}
}
