/*
 * Handles a modpack deletion request by passing the modpack id, backup flag and operation id to
 * the modpack instance service, then reporting success through the request's callback.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API;
using Dratavo.Plugin.API.Handlers;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class DeleteModpackRequestHandler : AsyncApiRequestHandlerBase<DeleteModpackRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public DeleteModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(DeleteModpackRequest request, CancellationToken cancellationToken)
        {
            await _modpackInstanceService.DeleteModpackAsync(request.ModpackId, request.DeleteBackups, request.OperationId);

            // Success is reported only after the awaited delete finishes. If the delete throws,
            // this callback is never reached and the exception leaves the method.
            request.Callback(new CallbackResult(true));
        }
    }
}
