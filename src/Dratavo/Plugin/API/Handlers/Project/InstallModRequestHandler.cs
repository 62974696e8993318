/*
 * Installs a mod file into a game instance. The instance, mod and file IDs, together with the
 * request's InstallSource, are passed to InstallModAsync. Once that call finishes, the result's
 * Success and Error are forwarded in a CallbackResult.
 */
using Dratavo.AppService.Mods;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.Project;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Project
{
    internal class InstallModRequestHandler : AsyncApiRequestHandlerBase<InstallModRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public InstallModRequestHandler(IExclusiveRequestExecutor requestExecutor, IInstalledModsAppService installedModsAppService, IInitializationService initializationService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override async Task HandleRequest(InstallModRequest request, CancellationToken cancellationToken)
        {
            var result = await _installedModsAppService.InstallModAsync(request.GameInstanceID, request.ModID, request.FileID, request.InstallSource);

            // Unlike the prerequisite and saved-variables handlers, no error code is passed, only
            // the error.
            request.Callback(new CallbackResult(result.Success, result.Error));
        }
    }
}
