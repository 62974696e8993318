/*
 * Renames one stored custom skin, identified by Uuid and Id, to the request's Name through the
 * custom skin repository, then reports success.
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
    internal class MinecraftRenameCustomSkinRequestHandler : AsyncApiRequestHandlerBase<MinecraftRenameCustomSkinRequest>
    {
        private readonly IMinecraftCustomSkinRepository _minecraftCustomSkinRepository;

        public MinecraftRenameCustomSkinRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftCustomSkinRepository minecraftCustomSkinRepository) : base(requestExecutor, initializationService, true)
        {
            _minecraftCustomSkinRepository = minecraftCustomSkinRepository;
        }

        protected override async Task HandleRequest(MinecraftRenameCustomSkinRequest request, CancellationToken cancellationToken)
        {
            // The callback follows the awaited rename, so success is reported only after the
            // repository task completes; an exception from RenameAsync skips it.
            await _minecraftCustomSkinRepository.RenameAsync(request.Uuid, request.Id, request.Name);

            request.Callback(new(true));
        }
    }
}
