/*
 * Update step that backs up an instance. The parsed step arguments supply the instance, operation
 * and file identifiers plus the BackupInstance value. All four are forwarded to the service, and
 * success is reported once it returns.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class McUpdateBackupInstanceRequestHandler : AsyncApiRequestHandlerBase<McUpdateBackupInstanceRequest>
    {
        const bool IsLongRunningRequest = true;

        private readonly IModpackInstanceService _modpackInstanceService;

        public McUpdateBackupInstanceRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(McUpdateBackupInstanceRequest request, System.Threading.CancellationToken cancellationToken)
        {
            McUpdateStepArgs backupArgs = McUpdateStepArgs.FromJson(request.Args);
            // Among the handlers here, this is the only one that reads BackupInstance from the
            // shared step arguments. The other step handlers leave it unused.
            await _modpackInstanceService.InternalMcUpdateBackupInstanceAsync(backupArgs.InstanceId, backupArgs.OperationId, backupArgs.FileId, backupArgs.BackupInstance);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
