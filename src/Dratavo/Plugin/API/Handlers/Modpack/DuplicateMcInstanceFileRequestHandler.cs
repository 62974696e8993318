/*
 * Duplicates a Minecraft instance's files. JSON args supply the source and destination install
 * paths and a name, and the modpack instance service performs the copy. Success is reported once
 * that call completes.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class DuplicateMcInstanceFileRequestHandler : AsyncApiRequestHandlerBase<DuplicateMcInstanceFileRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public DuplicateMcInstanceFileRequestHandler(IExclusiveRequestExecutor requestExecutor, IModpackInstanceService modpackInstanceService, IInitializationService initializationService)
            : base(requestExecutor, initializationService, true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(DuplicateMcInstanceFileRequest request, CancellationToken cancellationToken)
        {
            var args = DuplicateMcInstanceFileArgs.FromJson(request.Args);
            await _modpackInstanceService.InternalDuplicateMcInstanceFileAsync(args.SourceInstallPath, args.DestInstallPath, args.Name);

            // Success is sent only after the awaited duplicate finishes. An exception from parsing
            // or copying leaves the method without sending any callback here.
            request.Callback(new CallbackResult(true));
        }
    }
}
