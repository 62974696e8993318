/*
 * Changes a modpack's properties. The request's JSON properties are parsed into an
 * UpdateModpackPropertiesRequest and applied, through the modpacks app service, to the modpack
 * named by ModpackId. The outcome is reported through the callback. Everything runs synchronously
 * and a completed task is returned.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Modpacks;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class ChangeModpackPropertiesRequestHandler : AsyncApiRequestHandlerBase<ChangeModpackPropertiesRequest>
    {
        private readonly IModpacksAppService _modpacksAppService;

        public ChangeModpackPropertiesRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IModpacksAppService modpacksAppService)
            : base(requestExecutor, initializationService, true)
        {
            _modpacksAppService = modpacksAppService;
        }

        protected override Task HandleRequest(ChangeModpackPropertiesRequest request, CancellationToken cancellationToken)
        {
            UpdateModpackPropertiesRequest propertiesRequest = null;
            // Invalid JSON is answered with an unsuccessful callback holding the exception
            // message. The method returns before the service is touched.
            try
            {
                propertiesRequest = BaseServiceRequest<UpdateModpackPropertiesRequest>.FromJson(request.Properties);
            }
            catch (System.Exception e)
            {
                request.Callback(new CallbackResult(false, e.Message));
                return Task.CompletedTask;
            }

            _modpacksAppService.ChangeModpackProperties(request.ModpackId, propertiesRequest);

            // Success is reported once the change call returns without throwing.
            request.Callback(new CallbackResult(true));
            
            return Task.CompletedTask;
        }
    }
}
