/*
 * Changes the modloader version of one Minecraft game instance through the Minecraft app service,
 * using the request's game instance id and version. It reports success after the update task
 * finishes. It runs on the exclusive executor, and its base receives the initialization service
 * and true.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance
{
    internal class MinecraftUpdateInstanceModloaderVersionRequestHandler : AsyncApiRequestHandlerBase<MinecraftUpdateInstanceModloaderVersionRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;

        public MinecraftUpdateInstanceModloaderVersionRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IMinecraftAppService minecraftAppService
        ) : base(requestExecutor, initializationService, true)
        {
            _minecraftAppService = minecraftAppService;
        }

        protected override async Task HandleRequest(MinecraftUpdateInstanceModloaderVersionRequest request, CancellationToken cancellationToken)
        {
            // An exception from the update skips the success callback and propagates out of
            // HandleRequest.
            await _minecraftAppService.UpdateInstanceModloaderVersionAsync(request.GameInstanceID, request.Version);
            request.Callback(new CallbackResult(true));
        }
    }
}
