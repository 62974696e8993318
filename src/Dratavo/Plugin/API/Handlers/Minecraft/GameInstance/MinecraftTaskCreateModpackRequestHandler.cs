/*
 * Starts modpack creation for a client request by passing the requested mod ID, file ID, name and
 * install source straight to the app service, then reports success through the callback once that
 * call completes.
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
	internal class MinecraftTaskCreateModpackRequestHandler : AsyncApiRequestHandlerBase<MinecraftTaskCreateModpackRequest>
	{
		private readonly IMinecraftAppService _minecraftAppService;

		public MinecraftTaskCreateModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
		{
			_minecraftAppService = minecraftAppService;
		}

		protected override async Task HandleRequest(MinecraftTaskCreateModpackRequest request, CancellationToken cancellationToken)
		{
			await _minecraftAppService.CreateModpackAsync(request.ModID, request.FileID, request.Name, request.InstallSource);

			// This is reached only after CreateModpackAsync finishes without throwing, and the
			// result carries no payload.
			request.Callback(new Client.Contract.CallbackResult(true, "", ""));
		}
	}
}
