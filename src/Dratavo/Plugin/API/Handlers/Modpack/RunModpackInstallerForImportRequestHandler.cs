/*
 * Runs the modpack installer for an instance being imported. The instance id, operation id and
 * temporary directory are parsed from the JSON args and passed to the modpack instance service,
 * and success is then reported through the callback.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading.Tasks;
using System.Threading;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class RunModpackInstallerForImportRequestHandler : AsyncApiRequestHandlerBase<RunModpackInstallerForImportRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public RunModpackInstallerForImportRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService
        ) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(RunModpackInstallerForImportRequest request, CancellationToken cancellationToken)
        {
            RunModpackInstallerForImportArgs args = RunModpackInstallerForImportArgs.FromJson(request.Args);

            // A null ExcludedFiles value is replaced by an empty array, so the service receives an
            // array rather than null when the caller sends none.
            await _modpackInstanceService.InternalRunModpackInstallerForImportAsync(
                args.InstanceId, args.OperationId, args.TempDir, args.ExcludedFiles ?? new string[0]);

            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
