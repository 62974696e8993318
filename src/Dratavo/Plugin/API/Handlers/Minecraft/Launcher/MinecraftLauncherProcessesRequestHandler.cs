/*
 * Asks the app service about running launcher processes, passing the request's Terminate flag, and
 * returns the boolean it reports.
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
    internal class MinecraftLauncherProcessesRequestHandler : AsyncApiRequestHandlerBase<MinecraftLauncherProcessesRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;

        public MinecraftLauncherProcessesRequestHandler(IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IMinecraftAppService minecraftAppService)
            : base(requestExecutor, initializationService)
        {
            _minecraftAppService = minecraftAppService;
        }

        protected override async Task HandleRequest(MinecraftLauncherProcessesRequest request, CancellationToken cancellationToken)
        {
            // Awaited so that the answer reflects the finished check. The boolean goes back
            // through the single-argument CallbackResult constructor rather than the
            // flag-and-strings form.
            bool processes = await _minecraftAppService.CheckLauncherProcessesAsync(request.Terminate);
            request.Callback(new CallbackResult<bool>(processes));
        }
    }
}
