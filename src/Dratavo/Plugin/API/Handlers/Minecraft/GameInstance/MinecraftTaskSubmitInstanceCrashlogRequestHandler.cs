/*
 * Submits crash logs for a Minecraft instance: the untyped CrashLogsData payload is parsed into a
 * typed submit request and sent, together with the instance Guid, to the Minecraft app service.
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
    internal class MinecraftTaskSubmitInstanceCrashlogRequestHandler : AsyncApiRequestHandlerBase<MinecraftTaskSubmitInstanceCrashlogRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;

        public MinecraftTaskSubmitInstanceCrashlogRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
        {
            _minecraftAppService = minecraftAppService;
        }

        protected override async Task HandleRequest(MinecraftTaskSubmitInstanceCrashlogRequest request, CancellationToken cancellationToken)
        {
            // Parsing happens first, so malformed crash-log data throws before the service is
            // called.
            SubmitMinecraftInstanceCrashlogRequest submitRequest = SubmitMinecraftInstanceCrashlogRequest.FromJson(request.CrashLogsData);

            await _minecraftAppService.SubmitInstanceCrashlogAsync(request.Guid, submitRequest);
            // This is reached only when the awaited submission finishes without throwing, so the
            // callback here always reports success.
            request.Callback(new CallbackResult(true));
        }
    }
}
