/*
 * Deletes the files of the instance at the request's install path through the modpack instance
 * service. The deletion is awaited and its DeleteInstanceFilesResult is returned through the
 * callback.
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
    internal class DeleteInstanceFilesRequestHandler : AsyncApiRequestHandlerBase<DeleteInstanceFilesRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public DeleteInstanceFilesRequestHandler(IExclusiveRequestExecutor requestExecutor, IModpackInstanceService modpackInstanceService, IInitializationService initializationService)
            : base(requestExecutor, initializationService, true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(DeleteInstanceFilesRequest request, CancellationToken cancellationToken)
        {
            var result = await _modpackInstanceService.DeleteInstanceFilesAsync(request.InstallPath);

            // The result object is forwarded as it is, so whatever the service recorded about the
            // deletion reaches the caller without being interpreted here.
            request.Callback(new CallbackResult<DeleteInstanceFilesResult>(result));
        }
    }
}
