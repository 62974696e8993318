/*
 * Deletes one modpack backup, found by a path taken from the request's JSON args, then reports
 * success. System.Threading is aliased as thread, which is why the token type is written
 * thread.CancellationToken.
 */
using thread = System.Threading;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.Request;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class DeleteModpackBackupRequestHandler : ModpackSeamRequestHandler<DeleteModpackBackupRequest>
    {
        public DeleteModpackBackupRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IModpackInstanceService modpackInstanceService
        ) : base(requestExecutor, initializationService, modpackInstanceService) { }

        protected override async Task HandleRequest(DeleteModpackBackupRequest request, thread.CancellationToken cancellationToken)
        {
            DeleteModpackBackupArgs args = DeleteModpackBackupArgs.FromJson(request.Args);
            
            // The path is forwarded as parsed, with no checks in this handler.
            await _modpackInstanceService.InternalDeleteModpackBackupAsync(args.BackupPath);

            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
