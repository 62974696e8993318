/*
 * Stores a batch of Minecraft servers sent by the caller. Each JSON entry in the request is parsed
 * into a MinecraftServerModel and copied field by field onto a MinecraftServerDatabaseModel. All
 * entries go to the server repository in a single AddManyAsync call. The request's callback
 * reports success only after that call completes.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Minecraft;
using Dratavo.Db.Models;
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
    internal class MinecraftAddServersRequestHandler : AsyncApiRequestHandlerBase<MinecraftAddServersRequest>
    {
        private readonly IMinecraftServerRepository _minecraftServerRepository;

        public MinecraftAddServersRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IMinecraftServerRepository minecraftServerRepository
        ) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _minecraftServerRepository = minecraftServerRepository;
        }

        protected override async Task HandleRequest(MinecraftAddServersRequest request, CancellationToken cancellationToken)
        {
            // Select is deferred, so each entry is parsed only when the repository enumerates the
            // sequence passed to it below.
            var servers = request.Servers.Select(MinecraftServerModel.FromJson);
            // Categories is stored as a JSON array string, and a null category list is written as
            // an empty array "[]" rather than "null".
            await _minecraftServerRepository.AddManyAsync(servers.Select(server => new MinecraftServerDatabaseModel
            {
                Id = server.id,
                Name = server.name,
                Address = server.address,
                ModpackProjectId = server.modpackProjectId,
                ModpackFileId = server.modpackFileId,
                ThumbnailUrl = server.thumbnailUrl,
                Owned = server.owned,
                Categories = JsonConvert.SerializeObject(server.categories ?? new string[0]),
            }));
            // This line is reached only if AddManyAsync does not throw, and an exception skips
            // this success callback.
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
