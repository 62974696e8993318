/*
 * Asks the modpack instance service for an available install path for a new instance, using the
 * game id, parent directory and name from the request's JSON args. The resulting
 * GetAvailableInstancePathResult is returned through the callback.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class GetAvailableInstancePathRequestHandler : AsyncApiRequestHandlerBase<GetAvailableInstancePathRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public GetAvailableInstancePathRequestHandler(IExclusiveRequestExecutor requestExecutor, IModpackInstanceService modpackInstanceService, IInitializationService initializationService)
            : base(requestExecutor, initializationService, true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(GetAvailableInstancePathRequest request, CancellationToken cancellationToken)
        {
            var args = GetAvailableInstancePathArgs.FromJson(request.Args);
            // How a free path is chosen is left entirely to the service. This handler only unpacks
            // the arguments and forwards the result.
            var result = await _modpackInstanceService.InternalGetAvailableInstancePathAsync(args.GameId, args.ParentDir, args.Name);

            request.Callback(new CallbackResult<GetAvailableInstancePathResult>(result));
        }
    }
}
