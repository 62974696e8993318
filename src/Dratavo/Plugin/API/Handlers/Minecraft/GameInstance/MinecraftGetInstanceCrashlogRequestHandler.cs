/*
 * Answers a crash-log query for one Minecraft game instance: the request's Guid string goes to the
 * Minecraft app service, and the returned text is sent back through the request's callback as the
 * data of a successful result.
 */
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Events;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance
{
    internal class MinecraftGetInstanceCrashlogRequestHandler : AsyncApiRequestHandlerBase<MinecraftGetInstanceCrashlogRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;

        public MinecraftGetInstanceCrashlogRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
        {
            _minecraftAppService = minecraftAppService;
        }

        protected override Task HandleRequest(MinecraftGetInstanceCrashlogRequest request, CancellationToken cancellationToken)
        {
            // This runs synchronously, so if the service throws, the exception leaves
            // HandleRequest directly and the callback is never invoked.
            string crashlog = _minecraftAppService.GetInstanceCrashlog(request.Guid);

            request.Callback(new CallbackResult<string>(true) { data = crashlog });

            return Task.CompletedTask;
        }
    }
}
