/*
 * Reads the current Minecraft install state from the app service and sends it back unchanged as
 * callback data, marked successful. Nothing is cached between requests.
 */
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.Minecraft.Launcher;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Minecraft.Launcher
{
    internal class MinecraftGetInstallStateRequestHandler : AsyncApiRequestHandlerBase<MinecraftGetInstallStateRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;

        public MinecraftGetInstallStateRequestHandler(IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IMinecraftAppService minecraftAppService)
            : base(requestExecutor, initializationService)
        {
            _minecraftAppService = minecraftAppService;
        }

        protected override Task HandleRequest(MinecraftGetInstallStateRequest request, CancellationToken cancellationToken)
        {
            // The state type is written with its full namespace because no using directive in this
            // file imports it.
            Dratavo.Games.Minecraft.DesktopService.Models.MinecraftInstallState result = _minecraftAppService.GetInstallState();
            // The reply is sent synchronously. Returning Task.CompletedTask keeps the async
            // handler signature without scheduling any work.
            request.Callback(new CallbackResult<Dratavo.Games.Minecraft.DesktopService.Models.MinecraftInstallState>(true, "", "")
            {
                data = result
            });
            return Task.CompletedTask;
        }
    }
}
