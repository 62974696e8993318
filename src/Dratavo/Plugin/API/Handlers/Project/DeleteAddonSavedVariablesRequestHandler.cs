/*
 * Deletes an addon's saved variables for a game instance by passing both IDs to the installed-mods
 * service. The result's Success, Error and ErrorCode are then forwarded to the request's callback.
 * Nothing is awaited, so an already completed Task is returned.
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
    internal class DeleteAddonSavedVariablesRequestHandler : AsyncApiRequestHandlerBase<DeleteAddonSavedVariablesRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public DeleteAddonSavedVariablesRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IInstalledModsAppService installedModsAppService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override Task HandleRequest(DeleteAddonSavedVariablesRequest request, CancellationToken cancellationToken)
        {
            var result = _installedModsAppService.DeleteSavedVariables(request.GameInstanceID, request.AddonID);

            // As in the prerequisite check, the error code is turned into its string form before
            // it goes into the CallbackResult.
            request.Callback(new CallbackResult(result.Success, result.Error, result.ErrorCode.ToString()));
            return Task.CompletedTask;
        }
    }
}
