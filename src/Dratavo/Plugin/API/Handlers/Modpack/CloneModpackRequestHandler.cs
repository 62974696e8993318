/*
 * Starts cloning a modpack from the request's JSON data through the Minecraft app service and
 * answers with a successful callback right away.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class CloneModpackRequestHandler : AsyncApiRequestHandlerBase<CloneModpackRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;

        public CloneModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService)
            : base(requestExecutor, initializationService, true)
        {
            _minecraftAppService = minecraftAppService;
        }

        protected override Task HandleRequest(CloneModpackRequest request, CancellationToken cancellationToken)
        {
            // This parse is not wrapped in a try block here, so malformed DataObj JSON leaves the
            // method as an exception rather than as a failure callback.
            var requestModel = BaseServiceRequest<CloneModpackRequestModel>.FromJson(request.DataObj);

            // The returned task is not awaited, so the callback below is sent without waiting for
            // the clone to finish.
            _minecraftAppService.CloneModpackAsync(requestModel);

            request.Callback(new CallbackResult(true));
            return Task.CompletedTask;
        }
    }
}
