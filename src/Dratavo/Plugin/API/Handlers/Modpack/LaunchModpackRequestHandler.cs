/*
 * Launches a modpack for a given game instance through the modpacks app service, then reports
 * success. Unlike the other handlers, this one does no awaiting.
 */
using Dratavo.AppService.Modpacks;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class LaunchModpackRequestHandler : AsyncApiRequestHandlerBase<LaunchModpackRequest>
    {
        const bool IsLongRunningRequest = true;
        private readonly IModpacksAppService _modpackAppService;

        public LaunchModpackRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IModpacksAppService modpackAppService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackAppService = modpackAppService;
        }

        /// <summary>
        /// This method is not async. An exception from LaunchModpack therefore leaves the method
        /// directly instead of through the returned task, and the callback is skipped.
        /// </summary>
        protected override Task HandleRequest(LaunchModpackRequest request, System.Threading.CancellationToken cancellationToken)
        {
            _modpackAppService.LaunchModpack(request.ModpackId, request.GameInstanceId);
            request.Callback(new CallbackResult(true, "", ""));
            // The launch call has already returned when this line runs, so a completed task is
            // handed back.
            return Task.CompletedTask;
        }
    }
}
