/*
 * Reads information about a modpack zip file: the untyped Args payload is parsed into arguments,
 * its SourceZipPath is passed to the modpack instance service, and the resulting info object is
 * returned through the callback.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Import;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class GetModpackZipInfoRequestHandler : AsyncApiRequestHandlerBase<GetModpackZipInfoRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public GetModpackZipInfoRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IModpackInstanceService modpackInstanceService) : base(requestExecutor, initializationService, true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(GetModpackZipInfoRequest request, CancellationToken cancellationToken)
        {
            // Only SourceZipPath is used from the parsed arguments.
            GetModpackZipInfoArgs args = GetModpackZipInfoArgs.FromJson(request.Args);
            GetModpackZipInfoResult result = await _modpackInstanceService.GetModpackZipInfoAsync(args.SourceZipPath);
            // The result is handed to the CallbackResult constructor itself, unlike the handlers
            // that set a data field on a success result.
            request.Callback(new CallbackResult<GetModpackZipInfoResult>(result));
        }
    }
}
