/*
 * Returns every saved Minecraft server to the caller. The handler awaits the repository's full row
 * list, copies each column into a client model, parses the stored Categories JSON string back into
 * a string array, and passes the finished array to the request callback.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Minecraft;
using Dratavo.Games.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.Server;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Newtonsoft.Json;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Minecraft.Server
{
    /// <summary>
    /// Returns all saved servers, turning database rows back into client models.
    /// </summary>
    internal class MinecraftGetServersRequestHandler : AsyncApiRequestHandlerBase<MinecraftGetServersRequest>
    {
        /// <summary>
        /// This repository is the only data source, and the handler keeps no other state between
        /// requests.
        /// </summary>
        private readonly IMinecraftServerRepository _minecraftServerRepository;

        public MinecraftGetServersRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IMinecraftServerRepository minecraftServerRepository
        ) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _minecraftServerRepository = minecraftServerRepository;
        }

        /// <summary>
        /// A null Categories column is parsed as "[]", so it comes back as an empty array, matching
        /// how the add handler stores missing categories.
        /// </summary>
        protected override async Task HandleRequest(MinecraftGetServersRequest request, CancellationToken cancellationToken)
        {
            // ToArray forces all the rows to be mapped here, before the callback runs.
            var servers = (await _minecraftServerRepository.GetAllAsync()).Select(m => new MinecraftServerModel
            {
                id = m.Id,
                name = m.Name,
                address = m.Address,
                modpackProjectId = m.ModpackProjectId,
                modpackFileId = m.ModpackFileId,
                thumbnailUrl = m.ThumbnailUrl,
                owned = m.Owned,
                categories = JsonConvert.DeserializeObject<string[]>(m.Categories ?? "[]")
            }).ToArray();
            // Unlike the add and delete handlers, this result carries the server array instead of
            // a success flag and two empty strings.
            request.Callback(new CallbackResult<MinecraftServerModel[]>(servers));
        }
    }
}
