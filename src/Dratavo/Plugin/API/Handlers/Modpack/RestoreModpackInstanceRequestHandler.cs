/*
 * Restores a modpack instance from a backup. The JSON args give a modpack id, a backup path and a
 * snapshot, which go to the modpack instance service from the ModpackSeamRequestHandler base
 * before success is reported.
 */
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.Request;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;

using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class RestoreModpackInstanceRequestHandler : ModpackSeamRequestHandler<RestoreModpackInstanceRequest>
    {
        public RestoreModpackInstanceRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IModpackInstanceService modpackInstanceService
        ) : base(requestExecutor, initializationService, modpackInstanceService) { }

        protected override async Task HandleRequest(RestoreModpackInstanceRequest request, CancellationToken cancellationToken)
        {
            RestoreModpackInstanceArgs args = RestoreModpackInstanceArgs.FromJson(request.Args);

            await _modpackInstanceService.InternalRestoreModpackInstanceAsync(args.ModpackId, args.BackupPath, args.Snapshot);
            // This line is reached only once the restore task completes without throwing, so a
            // failed restore sends no success callback from here.
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
