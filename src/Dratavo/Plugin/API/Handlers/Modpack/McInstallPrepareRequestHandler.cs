/*
 * Prepares a modpack install. The JSON arguments are parsed, and the project, file, install path
 * and install source are passed to the instance service. The install source is first converted to
 * the domain's install-source enum. The service's preparation result goes back through a typed
 * callback.
 */
using System;

using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class McInstallPrepareRequestHandler : AsyncApiRequestHandlerBase<McInstallPrepareRequest>
    {
        const bool IsLongRunningRequest = true;

        private readonly IModpackInstanceService _modpackInstanceService;

        public McInstallPrepareRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(McInstallPrepareRequest request, System.Threading.CancellationToken cancellationToken)
        {
            McInstallPrepareArgs mcInstallPrepareArgs = McInstallPrepareArgs.FromJson(request.Args);
            // An explicit enum cast does not check that the value is a defined member, so an
            // unknown install source reaches the service unchanged.
            McInstallPrepareResult result = await _modpackInstanceService.InternalMcInstallPrepareAsync(mcInstallPrepareArgs.ProjectId, mcInstallPrepareArgs.FileId, mcInstallPrepareArgs.InstallPath, (Dratavo.Domain.Games.InstallSource)mcInstallPrepareArgs.InstallSource);
            // The caller receives the service's result object rather than a bare success flag.
            request.Callback(new CallbackResult<McInstallPrepareResult>(result));
        }
    }
}
