/*
 * Updates an installed modpack by passing the request's modpack id, target file id and the two
 * instance flags unchanged to the modpack instance service, then reporting success.
 */
using FenlaLia.Contract;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance
{
    internal class UpdateModpackRequestHandler : AsyncApiRequestHandlerBase<UpdateModpackRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public UpdateModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IModpackInstanceService modpackInstanceService) : base(requestExecutor, initializationService, true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(UpdateModpackRequest request, CancellationToken cancellationToken)
        {
            // The callback below runs only after this await completes, so an exception here leaves
            // the caller without a callback.
            await _modpackInstanceService.UpdateModpackAsync(request.ModpackId, request.FileId, request.AsNewInstance, request.BackupInstance);

            request.Callback(new CallbackResult(true));
        }
    }
}
