/*
 * Checks that the request's operation ID is a lowercase hyphenated GUID and, if it is, awaits the
 * app service's launcher install for that ID before reporting success. A malformed ID is rejected
 * with a ReasonException carrying the invalid-operation-id code, and the service is never called.
 */
using System;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Minecraft.Launcher;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium.Utilities;

namespace Dratavo.Plugin.API.Handlers.Minecraft.Launcher
{
    internal class MinecraftInstallLauncherRequestHandler : AsyncApiRequestHandlerBase<MinecraftInstallLauncherRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;
        public MinecraftInstallLauncherRequestHandler(IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IMinecraftAppService minecraftAppService)
            : base(requestExecutor, initializationService)
        {
            _minecraftAppService = minecraftAppService;
        }

        [SupportedOSPlatform("windows")]
        protected override async Task HandleRequest(MinecraftInstallLauncherRequest request, CancellationToken cancellationToken)
        {
            // Only the canonical lowercase "D" spelling is accepted: the parsed GUID must
            // round-trip to exactly the string that was passed in.
            if (!Guid.TryParseExact(request.OperationId, "D", out Guid _) ||
                Guid.ParseExact(request.OperationId, "D").ToString() != request.OperationId)
            {
                // An uppercase form of a valid GUID passes TryParseExact, because parsing ignores
                // case, but ToString yields lowercase, so the comparison fails and this line
                // throws. Braced or hyphen-free forms already fail the "D" parse, and the ||
                // short-circuit keeps ParseExact from ever seeing them.
                throw new ReasonException(
                    ModpackInstallCode.InvalidOperationId.ToString(),
                    $"Operation id must be a lowercase GUID, got '{request.OperationId}'");
            }

            await _minecraftAppService.InstallLauncherAsync(request.OperationId);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
