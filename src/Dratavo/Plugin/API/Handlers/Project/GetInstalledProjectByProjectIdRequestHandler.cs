/*
 * Finds the installed project that matches a project ID within a game instance. Args are parsed
 * into GetInstalledProjectByProjectIdArgs, and their InstanceId and ProjectId go to GetByProjectId
 * on the installed-mods service. The returned model is wrapped in a CallbackResult marked
 * successful.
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
    internal class GetInstalledProjectByProjectIdRequestHandler : AsyncApiRequestHandlerBase<GetInstalledProjectByProjectIdRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public GetInstalledProjectByProjectIdRequestHandler(IExclusiveRequestExecutor requestExecutor, IInstalledModsAppService installedModsAppService, IInitializationService initializationService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override async Task HandleRequest(GetInstalledProjectByProjectIdRequest request, CancellationToken cancellationToken)
        {
            // Parsing comes before the service call, so an exception from JsonParser.Parse means
            // the service is never reached and this method never calls the callback.
            var args = JsonParser.Parse<GetInstalledProjectByProjectIdArgs>(request.Args);
            var model = await _installedModsAppService.GetByProjectId(args.InstanceId, args.ProjectId);

            request.Callback(new CallbackResult<InstalledModModel>(success: true) { data = model });
        }
    }
}
