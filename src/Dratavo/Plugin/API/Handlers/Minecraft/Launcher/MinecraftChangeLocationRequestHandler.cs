/*
 * Passes the request's TargetFolder to the app service's ChangeLocationAsync and reports success
 * once that asynchronous call has completed.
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
    internal class MinecraftChangeLocationRequestHandler : AsyncApiRequestHandlerBase<MinecraftChangeLocationRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;

        public MinecraftChangeLocationRequestHandler(IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IMinecraftAppService minecraftAppService)
            : base(requestExecutor, initializationService)
        {
            _minecraftAppService = minecraftAppService;
        }

        protected override async Task HandleRequest(MinecraftChangeLocationRequest request, CancellationToken cancellationToken)
        {
            // Awaited so that the callback follows the finished change. An exception ends the
            // request without the success callback, and the cancellation token is not passed on.
            await _minecraftAppService.ChangeLocationAsync(request.TargetFolder);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
