/*
 * Returns the installed projects for one game instance. Args are parsed into
 * GetInstalledProjectsArgs, and only their InstanceId is passed to GetAll on the installed-mods
 * service. The resulting array goes back through the request's callback as successful data.
 */
using Dratavo.AppService.Mods;
using FenlaLia.Contract;
using FenlaLia.Contract.Project;
using Dratavo.Common.IO;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Project;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Project
{
    internal class GetInstalledProjectsRequestHandler : AsyncApiRequestHandlerBase<GetInstalledProjectsRequest>
    {
        private readonly IModelMapper _modelMapper;
        private readonly IInstalledModsAppService _installedModsAppService;

        public GetInstalledProjectsRequestHandler(IExclusiveRequestExecutor requestExecutor, IModelMapper modelMapper, IInstalledModsAppService installedModsAppService, IInitializationService initializationService) : base(requestExecutor, initializationService, true)
        {
            _modelMapper = modelMapper;
            _installedModsAppService = installedModsAppService;
        }

        protected override async Task HandleRequest(GetInstalledProjectsRequest request, System.Threading.CancellationToken cancellationToken)
        {
            var args = JsonParser.Parse<GetInstalledProjectsArgs>(request.Args);

            // GetAll is awaited, so the callback runs only after the service's task completes, and
            // the array is sent without further conversion.
            var instances = await _installedModsAppService.GetAll(args.InstanceId);

            request.Callback(new CallbackResult<InstalledModModel[]>(success: true) { data = instances });
        }
    }
}
