/*
 * Cancels the modpack task for the request's instance id through the modpacks app service and
 * answers with a successful callback, completing synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Modpacks;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class CancelModpackTaskRequestHandler : AsyncApiRequestHandlerBase<CancelModpackTaskRequest>
    {
        private readonly IModpacksAppService _modpacksAppService;

        public CancelModpackTaskRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IModpacksAppService modpacksAppService)
            : base(requestExecutor, initializationService, true)
        {
            _modpacksAppService = modpacksAppService;
        }

        protected override Task HandleRequest(CancelModpackTaskRequest request, CancellationToken cancellationToken)
        {
            _modpacksAppService.CancelModpackTask(request.InstanceId);

            // Success is reported unconditionally once CancelModpackTask returns. It does not tell
            // the caller whether a task was actually found or stopped.
            request.Callback(new CallbackResult(true));

            return Task.CompletedTask;
        }
    }
}
