/*
 * Handles a launch-vanilla request by awaiting the Minecraft app service's launch with the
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
	/// Answers once the launch task has run.
	/// </summary>
	internal class MinecraftTaskLaunchVanillaRequestHandler : AsyncApiRequestHandlerBase<MinecraftTaskLaunchVanillaRequest>
	{
		private readonly IMinecraftAppService _minecraftAppService;

		public MinecraftTaskLaunchVanillaRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
		{
			_minecraftAppService = minecraftAppService;
		}

		protected override async Task HandleRequest(MinecraftTaskLaunchVanillaRequest request, CancellationToken cancellationToken)
		{
			await _minecraftAppService.LaunchVanillaAsync(request.TerminateRunningProcesses);

			// If LaunchVanillaAsync throws, the await rethrows it before this line and no callback
			// is sent from this method.
			request.Callback(new Client.Contract.CallbackResult(true));
		}
	}
}
