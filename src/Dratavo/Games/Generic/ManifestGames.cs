/*
 * Builds and caches, per game id, the set of generic services that a manifest-driven game needs.
 * Every public getter goes through Resolve, which reads the game's settings, hands the config to
 * GameManifest and stores the outcome in a concurrent dictionary. That outcome is cached even when
 * it is null for a game without a usable manifest. As a result, any getter returns null for games
 * that are not manifest driven. The UE4SS prerequisites and install hooks stay null unless the
 * manifest has a ue4ss section.
 */
using System.Collections.Concurrent;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Settings;
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Logging;
using Dratavo.Radium.Games;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Dratavo.Radium.Games.Instance;
using System;

namespace Dratavo.Games.Generic
{
	/// <summary>
	/// Resolves manifest driven generic games: a game's logic comes from the manifest
	/// held in its game settings config, and games without a usable one are simply
	/// not registered.
	/// </summary>
	internal sealed class ManifestGames : IManifestGames, IManifestGameInstanceAdapters
	{
		private readonly ILogger _logger;
		private readonly ISettingsRepository _settingsRepository;
		private readonly IFileSystemService _fileSystemService;
		private readonly IGameInstanceRepository _gameInstanceRepository;
		private readonly IProjectRepository _projectRepository;
		private readonly IUE4SSManagementService _ue4ssManagementService;

		/// <summary>
		/// One entry per resolved game id. A value may be null for a game with no usable manifest,
		/// which stops repeated settings reads.
		/// </summary>
		private readonly ConcurrentDictionary<GameId, ManifestGame> _games =
			new ConcurrentDictionary<GameId, ManifestGame>();

		public ManifestGames(
			ILogger logger,
			ISettingsRepository settingsRepository,
			IFileSystemService fileSystemService,
			IGameInstanceRepository gameInstanceRepository,
			IProjectRepository projectRepository,
			IUE4SSManagementService ue4ssManagementService)
		{
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
			_fileSystemService = fileSystemService ?? throw new ArgumentNullException(nameof(fileSystemService));
			_gameInstanceRepository = gameInstanceRepository ?? throw new ArgumentNullException(nameof(gameInstanceRepository));
			_projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
			_ue4ssManagementService = ue4ssManagementService ?? throw new ArgumentNullException(nameof(ue4ssManagementService));
		}

		public IConcreteGameSpecificationsService GetSpecificationsService(GameId gameId)
		{
			return Resolve(gameId)?.Specifications;
		}

		public IGameModFilesScanner GetModFilesScanner(GameId gameId)
		{
			return Resolve(gameId)?.Scanner;
		}

		/// <summary>
		/// Unlike the other getters this takes an int id, which is cast to GameId before resolving.
		/// </summary>
		public IClonableGameInstanceGameAdapter GetInstanceAdapter(int gameId)
		{
			return Resolve((GameId)gameId)?.Adapter;
		}

		public IConcreteProjectPrerequisitesService GetPrerequisitesService(GameId gameId)
		{
			return Resolve(gameId)?.Prerequisites;
		}

		public IConcreteProjectInstallOperationHooks GetInstallOperationHooks(GameId gameId)
		{
			return Resolve(gameId)?.InstallHooks;
		}

		private ManifestGame Resolve(GameId gameId)
		{
			// Hits include cached nulls, so a game once found without a manifest returns null
			// without settings being read again.
			if (_games.TryGetValue(gameId, out var resolved))
			{
				return resolved;
			}

			GameSettings gameSettings;
			try
			{
				gameSettings = _settingsRepository.GetGameSettings((int)gameId);
			}
			catch (Exception ex)
			{
				// Returns before touching the cache, so a later call tries to read the settings
				// again.
				_logger.Warn(ex, $"{gameId}: could not read game settings.");
				return null;
			}

			// Build runs before GetOrAdd. If two threads race, both may build, and the value
			// stored first is returned to both.
			return _games.GetOrAdd(gameId, Build(gameId, gameSettings?.GameConfig));
		}

		private ManifestGame Build(GameId gameId, object gameConfig)
		{
			// No config means the game is not manifest driven, and Resolve still caches this null.
			if (gameConfig == null)
			{
				return null;
			}

			try
			{
				// A null here covers a null or rejected manifest; TryToOptions has already logged
				// version or game id mismatches.
				var options = GameManifest.TryToOptions(gameConfig, (int)gameId, _logger);
				if (options == null)
				{
					return null;
				}

				// The ue4ss options decide whether the UE4SS services are created. The
				// specifications, scanner and adapter are built for every accepted manifest.
				var ue4ss = options.Ue4ss;
				return new ManifestGame
				{
					Specifications = new GenericGameSpecificationsService(options),
					Scanner = new GenericProjectFilesScanner(_logger, _fileSystemService, _settingsRepository, options),
					Adapter = new GenericGameInstanceGameAdapter(options),
					Prerequisites = ue4ss == null ? null : new Ue4ssPrerequisitesService(
						_logger, _gameInstanceRepository, _projectRepository, _ue4ssManagementService, ue4ss),
					InstallHooks = ue4ss == null ? null : new Ue4ssInstallOperationHooks(
						_logger, _ue4ssManagementService, ue4ss),
				};
			}
			catch (Exception ex)
			{
				// Catches parse errors, missing required properties, unknown layouts and duplicate
				// ids. The null result is cached, so a broken manifest is not rebuilt on later
				// calls.
				_logger.Error(ex, $"{gameId}: failed to build the game from its manifest.");
				return null;
			}
		}

		/// <summary>
		/// Holds the services for one game; Prerequisites and InstallHooks are null when the
		/// manifest has no ue4ss section.
		/// </summary>
		private sealed class ManifestGame
		{
			internal IConcreteGameSpecificationsService Specifications { get; set; }
			internal IGameModFilesScanner Scanner { get; set; }
			internal IClonableGameInstanceGameAdapter Adapter { get; set; }
			internal IConcreteProjectPrerequisitesService Prerequisites { get; set; }
			internal IConcreteProjectInstallOperationHooks InstallHooks { get; set; }
		}
	}
}
