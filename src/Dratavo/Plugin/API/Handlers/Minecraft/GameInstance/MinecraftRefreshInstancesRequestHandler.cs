/*
 * Asks the Minecraft app service to refresh its set of game instances and then reports success to
 * the caller. The handler holds no state beyond the injected service.
 */
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance
{
    internal class MinecraftRefreshInstancesRequestHandler : AsyncApiRequestHandlerBase<MinecraftRefreshInstancesRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;

        public MinecraftRefreshInstancesRequestHandler(IExclusiveRequestExecutor requestExecutor,
                                                       IInitializationService initializationService,
                                                       IMinecraftAppService minecraftAppService) : base(
            requestExecutor,
            initializationService)
        {
            _minecraftAppService = minecraftAppService;
        }

        /// <summary>
        /// Marked Windows-only for the .NET platform compatibility analyzer, like the other
        /// instance handlers here.
        /// </summary>
        [ExcludeFromPlatform(NativePlatform.Osx, ExclusionReason.AppStoreSandbox)]
        [SupportedOSPlatform(OSPlatformNames.Windows)]
        protected override Task HandleRequest(MinecraftRefreshInstancesRequest request, CancellationToken cancellationToken)
        {
            // The callback is sent only after RefreshInstances returns. If that call throws, no
            // success callback is sent from here.
            _minecraftAppService.RefreshInstances();
            request.Callback(new CallbackResult(true, "", ""));

            return Task.CompletedTask;
        }
    }
}
