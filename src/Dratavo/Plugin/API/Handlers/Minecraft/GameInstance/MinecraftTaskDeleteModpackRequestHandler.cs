/*
 * Handles a delete-modpack API request by passing the game instance id and the delete-backups flag
 * to the Minecraft app service, then reporting success through the request's callback. The
 * constructor hands the executor, initialization service and a true flag to the base class and
 * keeps only the app service.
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
	internal class MinecraftTaskDeleteModpackRequestHandler : AsyncApiRequestHandlerBase<MinecraftTaskDeleteModpackRequest>
	{
		private readonly IMinecraftAppService _minecraftAppService;

		public MinecraftTaskDeleteModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
		{
			_minecraftAppService = minecraftAppService;
		}

		/// <summary>
		/// Deletion runs synchronously before the callback, so a throwing delete leaves the
		/// callback unsent.
		/// </summary>
		protected override Task HandleRequest(MinecraftTaskDeleteModpackRequest request, CancellationToken cancellationToken)
		{
			_minecraftAppService.DeleteModpack(request.GameInstanceID, request.DeleteBackups);

			request.Callback(new Client.Contract.CallbackResult(true, "", ""));

			// Nothing is awaited here, so a completed task is returned once the callback has run.
			return Task.CompletedTask;
		}
	}
}
