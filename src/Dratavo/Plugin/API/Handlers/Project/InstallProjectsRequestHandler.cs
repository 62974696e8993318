/*
 * Installs a batch of projects into a game instance and reports which ones failed. JSON arguments
 * are parsed into InstallProjectsArgs. Each file entry becomes a ModFilePair of project id and
 * file id. The batch goes to IInstalledModsAppService with the install source converted to the
 * domain enum. The returned failure array decides the success flag and the message.
 */
using Dratavo.AppService.Mods;
using FenlaLia.Contract;
using FenlaLia.Contract.Project;
using Dratavo.Domain.Projects;
using Dratavo.Plugin.API.Requests.Project;
using Dratavo.Plugin.Request;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Plugin.App.Services;

namespace Dratavo.Plugin.API.Handlers.Project
{
    internal class InstallProjectsRequestHandler : AsyncApiRequestHandlerBase<InstallProjectsRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public InstallProjectsRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInstalledModsAppService installedModsAppService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override async Task HandleRequest(InstallProjectsRequest request, CancellationToken cancellationToken)
        {
            var parameters = InstallProjectsArgs.FromJson(request.Args);
            // A null Files list becomes an empty array, so the service is called with zero
            // projects instead of failing on null.
            var projects = (parameters.Files ?? new InstallProjectsArgs.ProjectFileInfo[] { })
                .Select(file => new ModFilePair(file.ProjectId, file.FileId)).ToArray();

            // InstallSource is cast straight to the domain enum without a range check, so any
            // integer passes through.
            var failedInstallIdx = await _installedModsAppService.InstallProjectsAsync(
                parameters.GameInstanceGuid,
                projects,
                (Dratavo.Domain.Games.InstallSource)parameters.InstallSource);

            // Success holds only when the failure array is empty. For example, 5 projects with 2
            // failures give success false, the message "2 of 5 projects failed to install", and
            // the 2-element array as data.
            request.Callback(new CallbackResult<int[]>(
                failedInstallIdx.Length == 0,
                failedInstallIdx.Length == 0
                    ? string.Empty
                    : $"{failedInstallIdx.Length} of {projects.Length} projects failed to install",
                failedInstallIdx));
        }
    }
}
