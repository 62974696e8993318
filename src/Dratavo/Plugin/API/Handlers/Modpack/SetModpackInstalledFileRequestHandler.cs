/*
 * Records which file is installed for a modpack. The modpack id and file id from the JSON args go
 * to the modpack instance service supplied by the ModpackSeamRequestHandler base, and success is
 * reported after it completes.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Domain.Modpacks;
using System.Threading.Tasks;
using System.Threading;


namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class SetModpackInstalledFileRequestHandler : ModpackSeamRequestHandler<SetModpackInstalledFileRequest>
    {
        public SetModpackInstalledFileRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IModpackInstanceService modpackInstanceService
        ) : base(requestExecutor, initializationService, modpackInstanceService) { }

        protected override async Task HandleRequest(SetModpackInstalledFileRequest request, CancellationToken cancellationToken)
        {
            SetModpackInstalledFileArgs args = SetModpackInstalledFileArgs.FromJson(request.Args);
            
            // Both ids are forwarded as parsed, with no checks in this handler.
            await _modpackInstanceService.InternalSetModpackInstalledFileAsync(args.ModpackId, args.FileId);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
