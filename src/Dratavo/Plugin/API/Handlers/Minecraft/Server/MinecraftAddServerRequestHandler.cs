/*
 * Stores a Minecraft server described by a loosely typed payload, then reports success through the
 * request's callback. HandleRequest parses the payload with MinecraftServerModel.FromJson and
 * copies its fields one-to-one into a database model. It saves that model through the repository
 * and only then calls the callback, so a failure in parsing or saving means no success callback is
 * sent from here.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.Minecraft;
using Dratavo.Db.Models;
using Dratavo.Games.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.Server;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Newtonsoft.Json;

namespace Dratavo.Plugin.API.Handlers.Minecraft.Server;

internal class MinecraftAddServerRequestHandler : AsyncApiRequestHandlerBase<MinecraftAddServerRequest>
{
	private readonly IMinecraftServerRepository _minecraftServerRepository;

	public MinecraftAddServerRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftServerRepository minecraftServerRepository)
		: base(requestExecutor, initializationService, true)
	{
		_minecraftServerRepository = minecraftServerRepository;
	}

	protected override async Task HandleRequest(MinecraftAddServerRequest request, CancellationToken cancellationToken)
	{
		MinecraftServerModel server = MinecraftServerModel.FromJson(request.Server);

		var minecraftServer = new MinecraftServerDatabaseModel
		{
			Id = server.id,
			Name = server.name,
			Address = server.address,
			ModpackProjectId = server.modpackProjectId,
			ModpackFileId = server.modpackFileId,
			ModpackName = server.modpackName,
			ThumbnailUrl = server.thumbnailUrl,
			GameVersion = server.gameVersion,
			Owned = server.owned,
			Categories = JsonConvert.SerializeObject(server.categories ?? new string[0])
		};
		await _minecraftServerRepository.AddAsync(minecraftServer);

		// Runs only after AddAsync has completed, so success is reported only once the server has
		// been saved.
		request.Callback(new CallbackResult(true, "", ""));
	}
}
