/*
 * Passes the request's TargetFolder to the app service's IsValidLocation and returns the resulting
 * validity object as callback data.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Plugin.API.Requests.Minecraft.Launcher;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Minecraft.Launcher
{
    internal class MinecraftIsValidLocationRequestHandler : AsyncApiRequestHandlerBase<MinecraftIsValidLocationRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;

        public MinecraftIsValidLocationRequestHandler(IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IMinecraftAppService minecraftAppService)
            : base(requestExecutor, initializationService, false)
        {
            _minecraftAppService = minecraftAppService;
        }

        protected override Task HandleRequest(MinecraftIsValidLocationRequest request, CancellationToken cancellationToken)
        {
            // The callback's flag is true even when the folder is judged invalid. The verdict
            // lives only in the result object, so callers must read data, not the flag.
            MinecraftLauncherFolderValidityResult result = _minecraftAppService.IsValidLocation(request.TargetFolder);
            request.Callback(new CallbackResult<MinecraftLauncherFolderValidityResult>(true, "", "")
            {
                data = result
            });
            return Task.CompletedTask;
        }
    }
}
