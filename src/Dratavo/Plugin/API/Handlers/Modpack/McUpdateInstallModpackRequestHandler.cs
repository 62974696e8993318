/*
 * Installs the new modpack version during an update. The request's JSON arguments are parsed, and
 * their list of installed pack files is copied into the domain's installed-projects type. That
 * object is passed to the service along with the instance, operation and file identifiers and the
 * world-replacement choice. Success is reported once the service completes.
 */
using System.Linq;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class McUpdateInstallModpackRequestHandler : AsyncApiRequestHandlerBase<McUpdateInstallModpackRequest>
    {
        const bool IsLongRunningRequest = true;

        private readonly IModpackInstanceService _modpackInstanceService;

        public McUpdateInstallModpackRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(McUpdateInstallModpackRequest request, System.Threading.CancellationToken cancellationToken)
        {
            McUpdateInstallModpackArgs updatePackArgs = McUpdateInstallModpackArgs.FromJson(request.Args);
            // McUpdateInstalledPackProjects is also the type the read-installed-projects step
            // returns. Here it is rebuilt from the caller's arguments instead.
            McUpdateInstalledPackProjects installedPackProjects = new McUpdateInstalledPackProjects
            {
                InstalledPackFiles = updatePackArgs.InstalledPackFiles.Select(file => new McUpdateInstalledPackProjects.PackFile
                {
                    ProjectId = file.ProjectId,
                    FileId = file.FileId,
                    IsEnabled = file.IsEnabled
                }).ToArray(),
                InstalledProjectIds = updatePackArgs.InstalledProjectIds
            };

            // ReplaceExistingWorlds is passed through untouched, so the service decides how
            // existing worlds are handled.
            await _modpackInstanceService.InternalMcUpdateInstallModpackAsync(updatePackArgs.InstanceId, updatePackArgs.OperationId, updatePackArgs.FileId, installedPackProjects, updatePackArgs.ReplaceExistingWorlds);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
