/*
 * Lists the stored custom skins for one Uuid and maps each database record to a
 * MinecraftCustomSkinModel for the callback. Raw skin data bytes become a Base64 string. The array
 * is built before the callback, so the mapping runs exactly once.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.Minecraft;
using Dratavo.Games.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.CustomSkin;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Minecraft.CustomSkin
{
    internal class MinecraftGetCustomSkinsRequestHandler : AsyncApiRequestHandlerBase<MinecraftGetCustomSkinsRequest>
    {
        private readonly IMinecraftCustomSkinRepository _minecraftCustomSkinRepository;

        public MinecraftGetCustomSkinsRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftCustomSkinRepository minecraftCustomSkinRepository) : base(requestExecutor, initializationService, true)
        {
            _minecraftCustomSkinRepository = minecraftCustomSkinRepository;
        }

        protected override async Task HandleRequest(MinecraftGetCustomSkinsRequest request, CancellationToken cancellationToken)
        {
            var localResults = await _minecraftCustomSkinRepository.GetByUuidAsync(request.Uuid);

            // Null Data stays null instead of becoming an empty string. Example: the bytes 0x01
            // 0x02 become "AQI=".
            var results = localResults.Select(m => new MinecraftCustomSkinModel()
                {
                    id = m.Id,
                    uuid = m.Uuid,
                    name = m.Name,
                    url = m.Url,
                    addedAt = m.AddedAt,
                    data = m.Data != null ? Convert.ToBase64String(m.Data) : null,
                    variant = m.Variant,
                }
            )
            .ToArray();

            // If the repository returns no records, an empty array is sent rather than a failure.
            request.Callback(new CallbackResult<MinecraftCustomSkinModel[]>(results));
        }
    }
}
