/*
 * Returns the app content path from the mod settings service as successful string callback data.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.Settings;
using Dratavo.Plugin.API.Requests.Settings;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Settings
{
    internal class GetAppContentPathRequestHandler : AsyncApiRequestHandlerBase<GetAppContentPathRequest>
    {
        private readonly IModSettingsService _modSettingsService;

        public GetAppContentPathRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IModSettingsService modSettingsService
        )
            : base(requestExecutor, initializationService, verifyAPIInitialization: false)
        {
            _modSettingsService = modSettingsService;
        }

        protected override Task HandleRequest(GetAppContentPathRequest request, CancellationToken cancellationToken)
        {
            string result = _modSettingsService.GetAppContentPath();
            // Whatever GetAppContentPath returns, null or empty included, is sent with success
            // true.
            request.Callback(new CallbackResult<string>(success: true) {data = result});
            
            return Task.CompletedTask;
        }
    }
}
