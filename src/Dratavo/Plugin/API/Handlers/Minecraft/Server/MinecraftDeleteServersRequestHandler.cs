/*
 * Removes stored Minecraft servers. The request's id list goes unchanged to the server
 * repository's DeleteAsync, and success is then reported through the request callback.
 */
using FenlaLia.Contract;
using Dratavo.Games.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.Server;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Minecraft.Server
{
    internal class MinecraftDeleteServersRequestHandler : AsyncApiRequestHandlerBase<MinecraftDeleteServersRequest>
    {
        private readonly IMinecraftServerRepository _minecraftServerRepository;

        public MinecraftDeleteServersRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IMinecraftServerRepository minecraftServerRepository
        ) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _minecraftServerRepository = minecraftServerRepository;
        }

        protected override async Task HandleRequest(MinecraftDeleteServersRequest request, CancellationToken cancellationToken)
        {
            // The ids are not checked, filtered or deduplicated here, so the repository alone
            // decides how unknown or repeated ids are handled.
            await _minecraftServerRepository.DeleteAsync(request.Ids);
            // The callback is sent only after the deletion task completes without throwing.
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
