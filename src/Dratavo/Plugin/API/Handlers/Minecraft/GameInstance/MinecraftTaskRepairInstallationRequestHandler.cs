/*
 * Handles a repair-installation request by awaiting the Minecraft app service's repair with the
 * request's flag for ending running game processes, then reporting success. It takes the exclusive
 * request executor and hands it to the base with the true flag.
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
	/// Answers once the repair task has run.
	/// </summary>
	internal class MinecraftTaskRepairInstallationRequestHandler : AsyncApiRequestHandlerBase<MinecraftTaskRepairInstallationRequest>
	{
		private readonly IMinecraftAppService _minecraftAppService;

		public MinecraftTaskRepairInstallationRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
		{
			_minecraftAppService = minecraftAppService;
		}

		protected override async Task HandleRequest(MinecraftTaskRepairInstallationRequest request, CancellationToken cancellationToken)
		{
			await _minecraftAppService.RepairInstallationAsync(request.TerminateRunningProcesses);

			// If RepairInstallationAsync throws, the await rethrows it before this line and this
			// method sends no callback.
			request.Callback(new Client.Contract.CallbackResult(true));
		}
	}
}
