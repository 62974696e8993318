/*
 * Turns the manifest stored in a game's settings into that game's set of services and hands each
 * service out by game id. Every getter goes through Resolve, which returns the cached bundle or
 * reads the settings and lets Build parse the manifest into GenericGameOptions and construct the
 * services. The bundle lives in a concurrent dictionary that all getters share, so one resolve
 * serves all five lookups until Forget removes it. A getter returns null when the settings cannot
 * be read, the game has no manifest, or the manifest is rejected. Prerequisites and install hooks
 * are also null when the manifest has no ue4ss block.
 */
using System;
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

namespace Dratavo.Games.Generic {
    /// <summary>
    /// Builds the games that have a manifest in their game settings, on
    /// demand, and caches them.
    /// <para>
    /// <see cref="Forget"/> drops a cached game, so the next lookup
    /// resolves it again and picks up its current manifest.
    /// </para>
    /// </summary>
    internal sealed class ConfiguredGames : IConfiguredGames, IConfiguredGameInstanceAdapters {
        private readonly ILogger _logger;
        private readonly ISettingsRepository _settingsRepository;
        private readonly IFileSystemService _fileSystemService;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly IUE4SSManagementService _ue4ssManagementService;
        /// <summary>
        /// Keyed by game id. A stored null marks a game already found to have no usable manifest,
        /// and it stays that way until Forget removes it.
        /// </summary>
        private readonly ConcurrentDictionary<GameId, ConfiguredGame> _games
            = new ConcurrentDictionary<GameId, ConfiguredGame>();

        public ConfiguredGames(ILogger logger,
                               ISettingsRepository settingsRepository,
                               IFileSystemService fileSystemService,
                               IGameInstanceRepository gameInstanceRepository,
                               IProjectRepository projectRepository,
                               IUE4SSManagementService ue4ssManagementService) {
            // Each dependency is checked here, so a missing one fails at construction instead of
            // on the first lookup that reaches Build.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
            _fileSystemService = fileSystemService ?? throw new ArgumentNullException(nameof(fileSystemService));
            _gameInstanceRepository = gameInstanceRepository ?? throw new ArgumentNullException(nameof(gameInstanceRepository));
            _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            _ue4ssManagementService = ue4ssManagementService ?? throw new ArgumentNullException(nameof(ue4ssManagementService));
        }

        public IConcreteGameSpecificationsService GetSpecificationsService(GameId gameId) {
            return Resolve(gameId)?.Specifications;
        }

        public IGameModFilesScanner GetModFilesScanner(GameId gameId) {
            return Resolve(gameId)?.Scanner;
        }

        /// <summary>
        /// The int id is cast to GameId, so this lookup shares the cache with the GameId-based
        /// getters.
        /// </summary>
        public IClonableGameInstanceGameAdapter GetInstanceAdapter(int gameId) {
            return Resolve((GameId)gameId)?.Adapter;
        }

        public IConcreteProjectPrerequisitesService GetPrerequisitesService(GameId gameId) {
            return Resolve(gameId)?.Prerequisites;
        }

        public IConcreteProjectInstallOperationHooks GetInstallOperationHooks(GameId gameId) {
            return Resolve(gameId)?.InstallHooks;
        }

        /// <summary>
        /// Drops any environment built for <paramref name="gameId"/> so the
        /// next lookup resolves it again from its manifest.
        /// </summary>
        public void Forget(GameId gameId) {
            _games.TryRemove(gameId, out _);
        }

        private ConfiguredGame Resolve(GameId gameId) {
            // A cache hit returns at once, including a cached null, so the settings are read only
            // once per game until Forget.
            if (_games.TryGetValue(gameId, out var cached)) return cached;

            GameSettings settings;
            try {
                settings = _settingsRepository.GetGameSettings((int)gameId);
            }
            catch (Exception ex) {
                // A failed settings read is logged and returns null without caching it, so the
                // next lookup tries again.
                _logger.Warn(ex, $"{gameId}: could not read game settings.");
                return null;
            }

            // Build runs before GetOrAdd looks at the dictionary, so two concurrent first lookups
            // may each build a bundle. Only the first one stored is kept and returned to both
            // callers. Whatever Build returns is cached, null included.
            return _games.GetOrAdd(gameId, Build(gameId, settings?.GameConfig));
        }

        private ConfiguredGame Build(GameId gameId, object gameConfig) {
            if (gameConfig == null) return null; // the game does not have a manifest

            try {
                // TryToOptions returns null for a version or game id mismatch, which is then
                // cached like a missing manifest. Invalid content, such as an unknown layout or
                // missing ue4ss flags, throws and is handled by the catch below.
                var options = global::Dratavo.Games.Generic.GameConfig.TryToOptions(gameConfig, (int)gameId, _logger);
                if (options == null) return null;

                // Without a ue4ss block the bundle has no prerequisites or install hooks, and
                // their getters return null for this game.
                var ue4ss = options.Ue4ss;
                return new ConfiguredGame {
                    Specifications = new GenericGameSpecificationsService(options),
                    Scanner = new GenericProjectFilesScanner(_logger, _fileSystemService, _settingsRepository, options),
                    Adapter = new GenericGameInstanceGameAdapter(options),
                    Prerequisites = ue4ss == null ? null
                        : new Ue4ssPrerequisitesService(_logger, _gameInstanceRepository, _projectRepository,
                                                        _ue4ssManagementService, ue4ss),
                    InstallHooks = ue4ss == null ? null
                        : new Ue4ssInstallOperationHooks(_logger, _ue4ssManagementService, ue4ss)
                };
            }
            catch (Exception ex) {
                // The error is logged, then null is returned and cached, so a broken manifest is
                // not parsed again on every lookup. Forget allows a retry.
                _logger.Error(ex, $"{gameId}: failed to build the game from its manifest.");
                return null;
            }
        }

        /// <summary>
        /// Holds one game's services, all built from the same options.
        /// </summary>
        private sealed class ConfiguredGame {
            internal IConcreteGameSpecificationsService Specifications { get; set; }
            internal IGameModFilesScanner Scanner { get; set; }
            internal IClonableGameInstanceGameAdapter Adapter { get; set; }
            internal IConcreteProjectPrerequisitesService Prerequisites { get; set; }
            internal IConcreteProjectInstallOperationHooks InstallHooks { get; set; }
        }
    }
}
