/*
 * Launches a Minecraft instance from a request whose payload arrives as an untyped object, parsing
 * it into a typed launch request before handing it to the Minecraft app service.
 */
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using FenlaLia.Contract.Minecraft;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance
{
    internal class MinecraftTaskLaunchInstanceRequestHandler : AsyncApiRequestHandlerBase<MinecraftTaskLaunchInstanceRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;

        public MinecraftTaskLaunchInstanceRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
        {
            _minecraftAppService = minecraftAppService;
        }

        protected override async Task HandleRequest(MinecraftTaskLaunchInstanceRequest request, CancellationToken cancellationToken)
        {
            // FromJson converts DataObj into the typed launch request, so a parse failure throws
            // before anything is launched.
            LaunchMinecraftInstanceRequest launchRequest = LaunchMinecraftInstanceRequest.FromJson(request.DataObj);

            await _minecraftAppService.LaunchInstanceAsync(launchRequest);
            // Success is reported only after the launch task completes; a launch that throws skips
            // this callback.
            request.Callback(new CallbackResult(true));
        }
    }
}
