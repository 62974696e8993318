/*
 * Installs a modpack into an instance. The request's JSON arguments are parsed, and their
 * instance, operation, project and file identifiers go to the instance service. The service's
 * result is returned to the caller inside a typed callback result.
 */
using System;

using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class McInstallModpackRequestHandler : AsyncApiRequestHandlerBase<McInstallModpackRequest>
    {
        const bool IsLongRunningRequest = true;

        private readonly IModpackInstanceService _modpackInstanceService;

        public McInstallModpackRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(McInstallModpackRequest request, System.Threading.CancellationToken cancellationToken)
        {
            McInstallModpackArgs request_args = McInstallModpackArgs.FromJson(request.Args);
            var result = await _modpackInstanceService.InternalMcInstallModpackAsync(request_args.InstanceId, request_args.OperationId, request_args.ProjectId, request_args.FileId);
            // Unlike the plain success callbacks in the sibling handlers, this one hands back the
            // object the service returned.
            request.Callback(new CallbackResult<McInstallModpackResult>(result));
        }
    }
}
