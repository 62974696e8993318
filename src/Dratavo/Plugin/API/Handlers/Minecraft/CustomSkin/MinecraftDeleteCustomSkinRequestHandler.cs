/*
 * Deletes one stored custom skin, identified by the request's Uuid and Id, through the custom skin
 * repository, then reports success once the delete task completes.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Games.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.CustomSkin;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Minecraft.CustomSkin
{
    internal class MinecraftDeleteCustomSkinRequestHandler : AsyncApiRequestHandlerBase<MinecraftDeleteCustomSkinRequest>
    {
        private readonly IMinecraftCustomSkinRepository _minecraftCustomSkinRepository;

        public MinecraftDeleteCustomSkinRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftCustomSkinRepository minecraftCustomSkinRepository) : base(requestExecutor, initializationService, true)
        {
            _minecraftCustomSkinRepository = minecraftCustomSkinRepository;
        }

        protected override async Task HandleRequest(MinecraftDeleteCustomSkinRequest request, CancellationToken cancellationToken)
        {
            // The delete is awaited before the callback, so a failed delete propagates its
            // exception and no success callback is sent.
            await _minecraftCustomSkinRepository.DeleteAsync(request.Uuid, request.Id);

            request.Callback(new(true));
        }
    }
}
