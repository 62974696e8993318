/*
 * Handles a duplicate-modpack request by passing the game instance ID to the Minecraft app service
 * and then reporting success. DuplicateModpack is called synchronously and nothing is awaited, so
 * the handler's work ends as soon as that call returns.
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
	/// <summary>
	/// Answers once the copy is queued; the copy's end comes as the instance task's completed event.
	/// </summary>
	internal class MinecraftTaskDuplicateModpackRequestHandler : AsyncApiRequestHandlerBase<MinecraftTaskDuplicateModpackRequest>
	{
		private readonly IMinecraftAppService _minecraftAppService;

		public MinecraftTaskDuplicateModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
		{
			_minecraftAppService = minecraftAppService;
		}

		protected override Task HandleRequest(MinecraftTaskDuplicateModpackRequest request, CancellationToken cancellationToken)
		{
			_minecraftAppService.DuplicateModpack(request.GameInstanceID);

			// Success is reported with empty error fields; if DuplicateModpack throws, this line
			// is never reached and no callback comes from here.
			request.Callback(new Client.Contract.CallbackResult(true, "", ""));

			return Task.CompletedTask;
		}
	}
}
