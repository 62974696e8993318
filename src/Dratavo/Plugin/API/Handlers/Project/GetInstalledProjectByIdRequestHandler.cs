/*
 * Looks up one installed project. The request's Args are parsed into GetInstalledProjectByIdArgs,
 * and their InstanceId and InstalledProjectId go to the installed-mods service's GetById. The
 * model it returns is sent back as a successful callback result.
 */
using Dratavo.AppService.Mods;
using FenlaLia.Contract;
using FenlaLia.Contract.Project;
using Dratavo.Common.IO;
using Dratavo.Plugin.API.Requests.Project;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Project
{
    internal class GetInstalledProjectByIdRequestHandler : AsyncApiRequestHandlerBase<GetInstalledProjectByIdRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public GetInstalledProjectByIdRequestHandler(IExclusiveRequestExecutor requestExecutor, IInstalledModsAppService installedModsAppService, IInitializationService initializationService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override async Task HandleRequest(GetInstalledProjectByIdRequest request, CancellationToken cancellationToken)
        {
            var args = JsonParser.Parse<GetInstalledProjectByIdArgs>(request.Args);
            var model = await _installedModsAppService.GetById(args.InstanceId, args.InstalledProjectId);

            // Success is always true here, and whatever GetById returns, null included, is passed
            // as data. An exception from parsing or the lookup skips this callback.
            request.Callback(new CallbackResult<InstalledModModel>(success: true) {data = model});
        }
    }
}
