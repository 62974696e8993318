/*
 * Handles an internal request to delete one modpack instance. It awaits the instance service's
 * delete with the instance and operation identifiers taken straight from the request. It then
 * reports success through the request's callback.
 */
using System;

using FenlaLia.Contract;
using Dratavo.Domain;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class InternalDeleteInstanceRequestHandler : AsyncApiRequestHandlerBase<InternalDeleteInstanceRequest>
    {
        /// <summary>
        /// Passed to the base constructor as its long-running flag. Every handler shown here passes
        /// true in the same position.
        /// </summary>
        const bool IsLongRunningRequest = true;
        private readonly IModpackInstanceService _modpackInstanceService;

        public InternalDeleteInstanceRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(InternalDeleteInstanceRequest request, System.Threading.CancellationToken cancellationToken)
        {
            await _modpackInstanceService.InternalDeleteInstanceAsync(request.InstanceId, request.OperationId);
            // Reached only if the awaited delete did not throw. Success is reported with two empty
            // strings.
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
