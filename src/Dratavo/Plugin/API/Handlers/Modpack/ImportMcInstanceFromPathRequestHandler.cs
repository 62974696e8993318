/*
 * Imports an existing Minecraft instance from a folder. The request's install path goes to the
 * modpack instance service, the import is awaited, and its ImportMcInstanceFromPathResult is
 * returned in the callback.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class ImportMcInstanceFromPathRequestHandler : AsyncApiRequestHandlerBase<ImportMcInstanceFromPathRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public ImportMcInstanceFromPathRequestHandler(IExclusiveRequestExecutor requestExecutor, IModpackInstanceService modpackInstanceService, IInitializationService initializationService)
            : base(requestExecutor, initializationService, true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(ImportMcInstanceFromPathRequest request, CancellationToken cancellationToken)
        {
            var result = await _modpackInstanceService.InternalImportMcInstanceFromPathAsync(request.InstallPath);

            // No parsing happens here, since InstallPath is read straight from the request. The
            // outcome details are whatever the result object carries.
            request.Callback(new CallbackResult<ImportMcInstanceFromPathResult>(result));
        }
    }
}
