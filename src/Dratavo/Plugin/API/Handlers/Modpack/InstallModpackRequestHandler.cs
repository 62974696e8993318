/*
 * Starts a modpack install described by an untyped Args payload. After parsing, the operation id
 * is checked, and then the game id selects the path. Minecraft modpacks are created through the
 * Minecraft app service with a name and install source. Every other game goes to the general
 * modpacks app service. Success is reported once the chosen call returns.
 */
using Dratavo.AppService.Minecraft;
using Dratavo.AppService.Modpacks;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Events;
using Dratavo.Plugin.Request;
using Dratavo.Radium.Utilities;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class InstallModpackRequestHandler : AsyncApiRequestHandlerBase<InstallModpackRequest>
    {
        private readonly IModpacksAppService _modpackAppService;
        private readonly IMinecraftAppService _minecraftAppService;

        public InstallModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IModpacksAppService modpackAppService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
        {
            _modpackAppService = modpackAppService;
            _minecraftAppService = minecraftAppService;
        }

        protected override async Task HandleRequest(InstallModpackRequest request, CancellationToken cancellationToken)
        {
            InstallModpackRequestModel requestModel = InstallModpackRequestModel.FromJson(request.Args);

            // A non-null OperationId must parse as a GUID. For example "abc" fails with InvalidOperationId
            // before any install starts.
            if (requestModel.OperationId != null && !Guid.TryParse(requestModel.OperationId, out var _))
            {
                throw new ReasonException(ModpackInstallCode.InvalidOperationId.ToString(), $"Operation id must be a GUID, got '{requestModel.OperationId}'");
            }

            // A null OperationId passes the check above and reaches either service as null.
            if (requestModel.GameId == (int)GameId.Minecraft)
            {
                // The model's InstallSource value is cast straight to the InstallSource enum, and
                // this call is awaited before the callback.
                await _minecraftAppService.CreateModpackAsync(requestModel.ProjectId, requestModel.FileId, requestModel.Name, (InstallSource)requestModel.InstallSource, requestModel.OperationId);
            }
            else
            {
                // This branch is synchronous: InstallModpack is called without awaiting, so the
                // callback follows as soon as it returns.
                _modpackAppService.InstallModpack(requestModel.ProjectId, requestModel.FileId, requestModel.OperationId);
            }

            request.Callback(new CallbackResult(true));
        }
    }
}
