/*
 * Trims a modpack's stored backups. The modpack id and the InstancesToKeep count are read directly
 * from the request, passed to the modpack instance service, and success is then reported.
 */
using FenlaLia.Contract;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading.Tasks;
using System.Threading;


namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class TrimInstanceBackupsRequestHandler : AsyncApiRequestHandlerBase<TrimInstanceBackupsRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public TrimInstanceBackupsRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService
        ) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(TrimInstanceBackupsRequest request, CancellationToken cancellationToken)
        {
            // InstancesToKeep is forwarded with no range check, so the service decides what zero
            // or a negative count means.
            await _modpackInstanceService.TrimInstanceBackupsAsync(request.ModpackId, request.InstancesToKeep);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
