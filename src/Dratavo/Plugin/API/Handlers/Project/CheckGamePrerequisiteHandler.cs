/*
 * Checks a game instance's prerequisites through the installed-mods service. The result's Success,
 * Error and ErrorCode are sent back through the request's callback. The call is synchronous, so
 * the handler returns an already completed Task.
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
    internal class CheckGamePrerequisiteHandler : AsyncApiRequestHandlerBase<CheckGamePrerequisitesRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public CheckGamePrerequisiteHandler(IExclusiveRequestExecutor requestExecutor, IInstalledModsAppService installedModsAppService, IInitializationService initializationService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override Task HandleRequest(CheckGamePrerequisitesRequest request, CancellationToken cancellationToken)
        {
            var result = _installedModsAppService.CheckGamePrerequisites(request.GameInstanceID);

            // ErrorCode is passed in its string form, so the callback carries text and not the
            // code's own type.
            request.Callback(new CallbackResult(result.Success, result.Error, result.ErrorCode.ToString()));
            return Task.CompletedTask;
        }
    }
}
