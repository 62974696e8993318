/*
 * Answers a settings request by asking the migration service for Minecraft settings and handing
 * them to the request's callback. The work runs synchronously inside the asynchronous handler
 * contract, and the base handler is given false, as in the migrate handler.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Common;
using Dratavo.Plugin.API.Requests.Minecraft.General;
using Dratavo.Plugin.App;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;

namespace Dratavo.Plugin.API.Handlers.Minecraft.General
{
    internal class MinecraftGetTwitchSettingsRequestHandler : AsyncApiRequestHandlerBase<MinecraftGetTwitchSettingsRequest>
    {
        private readonly ITwitchMigration _twitchMigration;

        public MinecraftGetTwitchSettingsRequestHandler(IRequestExecutor requestExecutor,
            IInitializationService initializationService,             
            ITwitchMigration twitchMigration) 
            : base(requestExecutor, initializationService, false)
        {
            _twitchMigration = twitchMigration;
        }
        
        /// <summary>
        /// Reads the older launcher's Minecraft settings and returns them whatever they hold; the
        /// result is always flagged as successful.
        /// </summary>
        protected override Task HandleRequest(MinecraftGetTwitchSettingsRequest request, CancellationToken cancellationToken)
        {
            // If this call throws, the callback below is never reached from this method.
            var settings = _twitchMigration.GetMinecraftSettings();
            request.Callback(new CallbackResult<Radium.DesktopService.Features.Mods.Settings.Minecraft.MinecraftSettings>(true)
            {
                data = settings
            });
            
            // The work finishes before returning, so a completed task satisfies the asynchronous
            // override.
            return Task.CompletedTask;
        }
    }
}
