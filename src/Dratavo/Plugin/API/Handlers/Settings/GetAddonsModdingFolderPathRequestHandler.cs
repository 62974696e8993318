/*
 * Answers a request for the addons modding folder by reading the path from the mod settings
 * service and returning it in a successful callback result. The lookup is synchronous, so the
 * method returns a completed task after the callback has been invoked.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Common;
using Dratavo.Domain.Settings;
using Dratavo.Plugin.API.Handlers.Mods;
using Dratavo.Plugin.API.Requests.Settings;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;

namespace Dratavo.Plugin.API.Handlers.Settings
{
    internal class GetAddonsModdingFolderPathRequestHandler : AsyncApiRequestHandlerBase<GetAddonsModdingFolderPathRequest>
    {
        private readonly IModSettingsService _modSettingsService;
        public GetAddonsModdingFolderPathRequestHandler(IRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IModSettingsService modSettingsService) : base(requestExecutor, initializationService, false)
        {
            _modSettingsService = modSettingsService;
        }

        protected override Task HandleRequest(GetAddonsModdingFolderPathRequest request, CancellationToken cancellationToken)
        {
            var directoryPath = _modSettingsService.GetAddonsModdingFolderPath();

            // The path is forwarded unchanged; this handler does not check whether the directory
            // exists.
            request.Callback(new CallbackResult<string>(true)
            {
                data = directoryPath
            });
            
            return Task.CompletedTask;
        }
    }
}
