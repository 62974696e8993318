/*
 * Update step that applies metadata. The JSON arguments are parsed into the step-argument type
 * shared by several update handlers. The instance, operation and file identifiers are passed to
 * the service, and success is reported after it completes.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class McUpdateApplyMetadataRequestHandler : AsyncApiRequestHandlerBase<McUpdateApplyMetadataRequest>
    {
        const bool IsLongRunningRequest = true;

        private readonly IModpackInstanceService _modpackInstanceService;

        public McUpdateApplyMetadataRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(McUpdateApplyMetadataRequest request, System.Threading.CancellationToken cancellationToken)
        {
            // McUpdateStepArgs is the same argument shape used by the backup, delete-overrides,
            // get-addon, install-addon, prepare and read-projects handlers. This step reads three
            // of its fields.
            McUpdateStepArgs updatePackMetadataArgs = McUpdateStepArgs.FromJson(request.Args);
            await _modpackInstanceService.InternalMcUpdateApplyMetadataAsync(updatePackMetadataArgs.InstanceId, updatePackMetadataArgs.OperationId, updatePackMetadataArgs.FileId);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
