/*
 * Returns the app service's default location string to the caller as callback data. It is one of
 * three handlers here that pass false as a third argument to the base constructor.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.Minecraft.Launcher;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Minecraft.Launcher
{
    internal class MinecraftGetDefaultLocationRequestHandler : AsyncApiRequestHandlerBase<MinecraftGetDefaultLocationRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;

        public MinecraftGetDefaultLocationRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService)
            : base(requestExecutor, initializationService, false)
        {
            _minecraftAppService = minecraftAppService;
        }

        protected override Task HandleRequest(MinecraftGetDefaultLocationRequest request, CancellationToken cancellationToken)
        {
            // The string is relayed as returned, with no check for null or empty, and the reply
            // from this method is always marked successful.
            string result = _minecraftAppService.GetDefaultLocation();
            request.Callback(new CallbackResult<string>(true, "", "")
            {
                data = result
            });
            return Task.CompletedTask;
        }
    }
}
