/*
 * Stores a custom skin sent by the caller. The optional Base64 data is decoded and the variant is
 * normalized. The values are then copied into a MinecraftCustomSkinDatabaseModel, which the
 * repository saves. Invalid Base64 ends the request with a failure callback before anything is
 * saved.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Db.Models;
using Dratavo.Games.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.CustomSkin;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Minecraft.CustomSkin
{
    internal class MinecraftSaveCustomSkinRequestHandler : AsyncApiRequestHandlerBase<MinecraftSaveCustomSkinRequest>
    {
        private readonly IMinecraftCustomSkinRepository _minecraftCustomSkinRepository;

        public MinecraftSaveCustomSkinRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftCustomSkinRepository minecraftCustomSkinRepository) : base(requestExecutor, initializationService, true)
        {
            _minecraftCustomSkinRepository = minecraftCustomSkinRepository;
        }

        protected override async Task HandleRequest(MinecraftSaveCustomSkinRequest request, CancellationToken cancellationToken)
        {
            byte[] dataBytes;
            try
            {
                // Null or empty Data is stored as null bytes rather than decoded. Example: "AQI="
                // decodes to two bytes.
                dataBytes = string.IsNullOrEmpty(request.Data)
                    ? null
                    : Convert.FromBase64String(request.Data);
            }
            catch (FormatException ex)
            {
                request.Callback(new(false, $"Invalid base64 data: {ex.Message}"));
                return;
            }

            // Only the exact string SLIM keeps the slim variant; "slim", null or any other value
            // becomes CLASSIC.
            var variant = request.Variant == "SLIM" ? "SLIM" : "CLASSIC";

            var model = new MinecraftCustomSkinDatabaseModel()
            {
                Id = request.Id,
                Uuid = request.Uuid,
                Data = dataBytes,
                Name = request.Name,
                Url = request.Url,
                AddedAt = request.AddedAt,
                Variant = variant
            };

            await _minecraftCustomSkinRepository.SaveAsync(model);

            request.Callback(new(true));
        }
    }
}
