/*
 * Keeps the inherited in-memory games collection filled from the addon service, falling back to a
 * local JSON cache. GetRemoteItemsAsync fetches games from the server with retries, saves a
 * non-empty result to the local cache, and otherwise loads that cache. ProcessRemoteItems maps
 * each contract game to a domain Game and upserts it by id into the shared _collection. The query
 * members read _collection: Get and GamesSupportingAddons see only games with SupportsAddons,
 * while TryGet and GetAll see every game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dratavo.Common.Retry.Strategy;
using Dratavo.Domain.Games;
using Dratavo.Model.Mapping;
using Dratavo.Radium.Utilities;
using Dratavo.Server.Communication;
using Dratavo.Server.Communication.Exceptions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;

namespace Dratavo.TechService.Games
{
    [Obfuscation(Exclude=true, ApplyToMembers=true)]
	public class GameRepository : BaseAddonServiceDatabase<int, Game, Server.Contract.Games.Game>, IGameRepository
	{
		private readonly Dratavo.Logging.ILogger _logger;
		private readonly IModelMapper _modelMapper;
		private readonly IAddonServiceClient _addonServiceClient;
		private readonly ILocalGamesCache _localGamesCache;

		/// <summary>
		/// Rebuilt as a new list on every access.
		/// </summary>
		public List<Game> GamesSupportingAddons => (from p in GetAll()
			where p.SupportsAddons
			select p).ToList();

		/// <summary>
		/// Ids of addon-supporting games other than Minecraft.
		/// </summary>
		public HashSet<int> NonMinecraftAddonGameIDs => new HashSet<int>(GamesSupportingAddons.Where((Game g) => g.Id != (int)GameId.Minecraft).Select((Game g) => g.Id));

		public GameRepository(Dratavo.Logging.ILogger logger, IModelMapper modelMapper, IAddonServiceClient addonServiceClient, ILocalGamesCache localGamesCache)
		{
			_logger = logger;
			_modelMapper = modelMapper;
			_addonServiceClient = addonServiceClient;
			_localGamesCache = localGamesCache;
		}

		public IEnumerable<Game> GetAll()
		{
			// A null collection yields an empty sequence instead of throwing.
			return _collection?.Values ?? Enumerable.Empty<Game>();
		}

		public Game Get(int gameId)
		{
			// Returns null for a game that exists but does not support addons, unlike TryGet.
			return GamesSupportingAddons.FirstOrDefault((Game g) => g.Id == gameId);
		}

		public bool TryGet(int gameId, out Game game)
		{
			// Precondition: _collection must already exist, because unlike GetAll there is no null
			// fallback here.
			return _collection.TryGetValue(gameId, out game);
		}

		public override Task<DateTime?> GetLastUpdatedAsync()
		{
			if (_collection == null || _collection.Count <= 0)
			{
				// An empty or missing collection reports the earliest possible date rather than
				// null.
				return Task.FromResult((DateTime?)DateTime.MinValue.ToUniversalTime());
			}
			// The newest DateModified across all stored games.
			DateTime dateModified = (from g in _collection.Values
				orderby g.DateModified descending
				select g).FirstOrDefault().DateModified;
			return Task.FromResult((DateTime?)dateModified);
		}

		public override string GetFriendlyName()
		{
			return "Games";
		}

		protected override async Task<DateTime?> GetServiceTimestampAsync()
		{
			try
			{
				return await _addonServiceClient.GetGameDatabaseTimestampAsync();
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Failed getting games database timestamp from server");
				// Null tells the caller that the server timestamp could not be obtained.
				return null;
			}
		}

		protected override bool ProcessRemoteItems(IEnumerable<Server.Contract.Games.Game> items)
		{
			foreach (Server.Contract.Games.Game item in items)
			{
				Game game = _modelMapper.Map<Game>(item);
				// Upsert keyed by the contract id, so a later item with the same id replaces the
				// stored game.
				_collection.AddOrUpdate(item.Id, game, (int i, Game existingGame) => game);
			}
			return true;
		}

		protected override async Task<IEnumerable<Server.Contract.Games.Game>> GetRemoteItemsAsync()
		{
			IEnumerable<Server.Contract.Games.Game> games = null;
			try
			{
				// The retry helper runs with ExponentialStrategy(2, 5, 10) and passes each
				// exception to a predicate that tests for OfflineNetworkException. If retrying
				// still fails, the error is logged and games stays null.
				games = await Retry.DoAsync(async () => await _addonServiceClient.GetGamesAsync(), new ExponentialStrategy(2, 5, 10), "GameDatabase -> GetRemoteItems", (Exception ex) => ex is OfflineNetworkException);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Failed getting games from server");
			}
			// A null result and an empty result both fall through to the local cache.
			if (games != null && games.Any())
			{
				_logger.Info($"Loaded {games.Count()} games from the server");
				if (!_localGamesCache.TrySave(games))
				{
					_logger.Warn("Failed saving games to the local games cache");
				}
				return games;
			}
			_logger.Warn("Failed getting games list from server. Attempting to load from local cache");
			try
			{
				// A missing cache file makes Get throw FileNotFoundException. That lands in the
				// catch below and becomes a generic exception.
				IEnumerable<Server.Contract.Games.Game> cachedGames = _localGamesCache.Get();
				_logger.Info($"Loaded {cachedGames?.Count()} games from the local games cache");
				return cachedGames;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "An error occurred while loading the local games cache.");
				throw new Exception("Failed to load games from server and local cache");
			}
		}

		/// <summary>
		/// The explicit interface members forward to the base class implementations.
		/// </summary>
		Game IGameRepository.GetByKey(int gameId)
		{
			return GetByKey(gameId);
		}

		Task IGameRepository.UpdateCacheAsync(bool force)
		{
			return UpdateCacheAsync(force);
		}
	}
}
