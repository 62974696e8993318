/*
 * Applies a property change to one installed addon. The JSON properties, game instance id and
 * installed mod id are parsed together into an UpdateInstalledAddonPropertiesChange. The change is
 * passed to IInstalledModsAppService, and the service's Success and Error are reported through the
 * callback. Everything runs synchronously, so every path returns a completed task.
 */
using System;
using Dratavo.AppService.Mods;
using FenlaLia.Contract;
using FenlaLia.Contract.Project;
using Dratavo.Plugin.API.Requests.Project;
using Dratavo.Plugin.Request;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using UpdateInstalledAddonPropertiesChange = FenlaLia.Contract.Project.UpdateInstalledAddonPropertiesChange;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Plugin.App.Services;

namespace Dratavo.Plugin.API.Handlers.Project
{
    internal class UpdateInstalledAddonPropertiesRequestHandler :
        AsyncApiRequestHandlerBase<UpdateInstalledAddonPropertiesRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public UpdateInstalledAddonPropertiesRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInstalledModsAppService installedModsAppService,
            IInitializationService initializationService) : 
            base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override Task HandleRequest(UpdateInstalledAddonPropertiesRequest request, CancellationToken cancellationToken)
        {
            UpdateInstalledAddonPropertiesChange change = null;
            CommonAddonResponse response;

            try
            {
                // FromJson receives the game instance and mod ids along with the JSON, so the
                // resulting change already names its target.
                change = UpdateInstalledAddonPropertiesChange.FromJson(request.Properties, request.GameInstanceID,
                                                                       request.InstalledModId);
            } 
            catch (Exception e)
            {
                // Any parse exception becomes a failure callback carrying its Message. The method
                // then returns, and the service is never called with a missing change.
                request.Callback(new CallbackResult(false, e.Message, ""));
                return Task.CompletedTask;
            }

            // This call sits outside the try block. An exception from the service is therefore not
            // turned into a callback here and propagates out of the handler.
            response = _installedModsAppService.UpdateInstalledModProperties(change);
            request.Callback(new CallbackResult(response.Success, response.Error, ""));
            return Task.CompletedTask;
        }
    }
}
