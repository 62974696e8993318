/*
 * Sends the launcher types reported by the app service back to the caller. Like the location
 * handlers, it passes false as the third base-constructor argument.
 */
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Plugin.API.Requests.Minecraft.Launcher;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Minecraft.Launcher
{
    internal class MinecraftGetLauncherTypesRequestHandler : AsyncApiRequestHandlerBase<MinecraftGetLauncherTypesRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;

        public MinecraftGetLauncherTypesRequestHandler(IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IMinecraftAppService minecraftAppService)
            : base(requestExecutor, initializationService, false)
        {
            _minecraftAppService = minecraftAppService;
        }

        protected override Task HandleRequest(MinecraftGetLauncherTypesRequest request, CancellationToken cancellationToken)
        {
            // The sequence is passed on as an IEnumerable without being copied into an array. If
            // the service returns a lazy query, that query is enumerated only when whoever
            // consumes the callback reads it.
            IEnumerable<LauncherType> result = _minecraftAppService.GetLauncherTypes();
            request.Callback(new CallbackResult<IEnumerable<LauncherType>>(true, "", "")
            {
                data = result
            });
            return Task.CompletedTask;
        }
    }
}
