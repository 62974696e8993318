/*
 * Handles the start-installing-launcher API request by awaiting the Minecraft app service's
 * launcher install, then reporting success through the request's callback. The executor,
 * initialization service and true flag go to the base class, which decides how they are used.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.Launcher;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;

namespace Dratavo.Plugin.API.Handlers.Minecraft.Launcher
{
    /// <summary>
    /// Triggers the launcher installation process.
    /// </summary>
    internal class MinecraftStartInstallingLauncherRequestHandler : AsyncApiRequestHandlerBase<MinecraftStartInstallingLauncherRequest>
    {
        private readonly IMinecraftAppService _minecraftAppService;
        
        public MinecraftStartInstallingLauncherRequestHandler(IRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) 
            : base(requestExecutor, initializationService, true)
        {
            _minecraftAppService = minecraftAppService;
        }
        
        protected override async Task HandleRequest(MinecraftStartInstallingLauncherRequest request, CancellationToken cancellationToken)
        {
            // The callback below runs only after this await completes; if the install throws, this
            // method sends no success result.
            await _minecraftAppService.InstallLauncherAsync(null);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
