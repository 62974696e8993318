/*
 * Runs a modpack backup. The JSON args are parsed for a modpack id and an operation id, and the
 * backup runs through the modpack instance service supplied by the ModpackSeamRequestHandler base.
 * The resulting ModpackBackupResult is returned through a typed callback.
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
    internal class BackupModpackInstanceRequestHandler : ModpackSeamRequestHandler<BackupModpackInstanceRequest>
    {
        public BackupModpackInstanceRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IModpackInstanceService modpackInstanceService
        ) : base(requestExecutor, initializationService, modpackInstanceService) { }

        protected override async Task HandleRequest(BackupModpackInstanceRequest request, CancellationToken cancellationToken)
        {
            // request.Args holds JSON and is parsed before any service work, so args that fail to
            // parse never start a backup.
            BackupModpackInstanceArgs args = BackupModpackInstanceArgs.FromJson(request.Args);

            ModpackBackupResult result = await _modpackInstanceService.InternalBackupModpackInstanceAsync(args.ModpackId, args.OperationId);
            
            request.Callback(new CallbackResult<ModpackBackupResult>(result));
        }
    }
}
