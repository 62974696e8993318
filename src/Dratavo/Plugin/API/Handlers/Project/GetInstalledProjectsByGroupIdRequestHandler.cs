/*
 * Lists the installed projects in one group of a game instance. Args are parsed into
 * GetInstalledProjectsByGroupIdArgs, and their InstanceId and GroupId go to GetByGroupId. The
 * returned array is sent back as successful callback data.
 */
using Dratavo.AppService.Mods;
using FenlaLia.Contract;
using FenlaLia.Contract.Project;
using Dratavo.Common.IO;
using Dratavo.Plugin.API.Requests.Project;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Project
{
    internal class GetInstalledProjectsByGroupIdRequestHandler : AsyncApiRequestHandlerBase<GetInstalledProjectsByGroupIdRequest>
    {
        private readonly IInstalledModsAppService _installedModsAppService;

        public GetInstalledProjectsByGroupIdRequestHandler(IExclusiveRequestExecutor requestExecutor, IInstalledModsAppService installedModsAppService, IInitializationService initializationService) : base(requestExecutor, initializationService, true)
        {
            _installedModsAppService = installedModsAppService;
        }

        protected override async Task HandleRequest(GetInstalledProjectsByGroupIdRequest request, System.Threading.CancellationToken cancellationToken)
        {
            var args = JsonParser.Parse<GetInstalledProjectsByGroupIdArgs>(request.Args);
            var instances = await _installedModsAppService.GetByGroupId(args.InstanceId, args.GroupId);

            // The array is forwarded as returned, whatever its length, so an empty group and a
            // filled one both report success.
            request.Callback(new CallbackResult<InstalledModModel[]>(success: true) { data = instances });
        }
    }
}
