/*
 * Installs a batch of projects into a modpack. The request's JSON args are parsed and each listed
 * file is converted into a ProjectToIntallInfo. The resulting array is passed, with the modpack
 * and operation ids, to the modpack instance service. Success is reported after the batch call
 * completes.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class InstallProjectsBatchRequestHandler : AsyncApiRequestHandlerBase<InstallProjectsBatchRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public InstallProjectsBatchRequestHandler(IExclusiveRequestExecutor requestExecutor, IModpackInstanceService modpackInstanceService, IInitializationService initializationService)
            : base(requestExecutor, initializationService, true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(InstallProjectsBatchRequest request, CancellationToken cancellationToken)
        {
            var args = InstallProjectsBatchArgs.FromJson(request.Args);
            // A null Files list is treated as empty, so the service then receives a zero-length
            // array instead of null. For example, three files in args yield three install infos
            // carrying the same ProjectId, FileId, IsLocked and Required values.
            var projectsToInstall = (args.Files ?? System.Array.Empty<InstallProjectsBatchArgs.ProjectFileInfo>()).Select(f => new ProjectToIntallInfo()
            {
                ProjectId = f.ProjectId,
                FileId = f.FileId,
                IsLocked = f.IsLocked,
                Required = f.Required
            }).ToArray();
            await _modpackInstanceService.InstallProjectsBatchAsync(args.ModpackId, args.OperationId, projectsToInstall);

            request.Callback(new CallbackResult(true));
        }
    }
}
