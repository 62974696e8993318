/*
 * Handles cleanup after a cancelled install. It parses the request's JSON arguments and passes
 * only their instance identifier to the service's cleanup. Success is reported once that cleanup
 * has been awaited.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

using System;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class McInstallCancelCleanupRequestHandler : AsyncApiRequestHandlerBase<McInstallCancelCleanupRequest>
    {
        const bool IsLongRunningRequest = true;

        private readonly IModpackInstanceService _modpackInstanceService;

        public McInstallCancelCleanupRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(McInstallCancelCleanupRequest request, System.Threading.CancellationToken cancellationToken)
        {
            // Args holds a JSON payload. Only the InstanceId of the parsed object is used below.
            McInstallCancelCleanupArgs cleanupArgs = McInstallCancelCleanupArgs.FromJson(request.Args);
            await _modpackInstanceService.InternalMcInstallCancelCleanupAsync(cleanupArgs.InstanceId);
            // Runs only after the cleanup has completed without throwing.
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
