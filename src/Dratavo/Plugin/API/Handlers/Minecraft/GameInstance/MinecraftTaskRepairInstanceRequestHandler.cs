/*
 * Forwards a repair request for one game instance, identified by the request's GameInstanceID, to
 * the Minecraft app service and then signals success.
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
    internal class MinecraftTaskRepairInstanceRequestHandler : AsyncApiRequestHandlerBase<MinecraftTaskRepairInstanceRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;

        public MinecraftTaskRepairInstanceRequestHandler(IExclusiveRequestExecutor requestExecutor,
                                                         IInitializationService initializationService,
                                                         IMinecraftAppService minecraftAppService) : base(
            requestExecutor,
            initializationService)
        {
            _minecraftAppService = minecraftAppService;
        }

        [ExcludeFromPlatform(NativePlatform.Osx, ExclusionReason.AppStoreSandbox)]
        [SupportedOSPlatform(OSPlatformNames.Windows)]
        protected override Task HandleRequest(MinecraftTaskRepairInstanceRequest request, CancellationToken cancellationToken)
        {
            // The callback follows as soon as RepairInstance returns. This handler waits on
            // nothing else and passes no cancellation token.
            _minecraftAppService.RepairInstance(request.GameInstanceID);
            // Both strings are empty on success. The modloader handler shows that on failure the
            // second string carries a message and the third a reason code.
            request.Callback(new CallbackResult(true, "", ""));

            return Task.CompletedTask;
        }
    }
}
