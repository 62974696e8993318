/*
 * Resolves the folder paths for a Minecraft instance being built from a manifest. The JSON args
 * supply a temporary folder path, a sanitized name and a manifest image. The modpack instance
 * service turns these into a ResolveMcInstancePathsResult, which is returned through a typed
 * callback.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading.Tasks;
using System.Threading;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class ResolveMcInstancePathsRequestHandler : AsyncApiRequestHandlerBase<ResolveMcInstancePathsRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public ResolveMcInstancePathsRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService
        ) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(ResolveMcInstancePathsRequest request, CancellationToken cancellationToken)
        {
            ResolveMcInstancePathsArgs args = ResolveMcInstancePathsArgs.FromJson(request.Args);

            // All three values are forwarded exactly as parsed, with no null or empty checks made
            // in this handler.
            ResolveMcInstancePathsResult result = await _modpackInstanceService.InternalResolveMcInstancePathsAsync(args.TempFolderPath, args.SanitizedName, args.ManifestImage);
            request.Callback(new CallbackResult<ResolveMcInstancePathsResult>(result));
        }
    }
}
