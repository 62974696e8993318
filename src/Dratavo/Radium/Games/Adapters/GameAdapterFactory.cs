/*
 * One shared object serves as six adapter factories. It indexes every injected detector, launcher,
 * modpack launcher, prerequisite detector, mod-file scanner and mod-file analyzer by its GameId,
 * and hands out the one that matches a requested game. Each interface's Create is implemented
 * explicitly, so callers reach it only through that interface. Lookups differ on a miss: game
 * launchers fall back to the Unknown launcher, and mod-file scanners fall back to the configured
 * games source. Modpack launchers log an error and return null, and the rest return null silently.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Detection;
using Dratavo.Domain.Games.Launch;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Modpacks.Launch;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;

namespace Dratavo.Radium.Games.Adapters
{
    internal class GameAdapterFactory : IGameDetectorFactory, IGameLauncherFactory, IModpackLauncherFactory,
        IGamePrerequisiteDetectorFactory, IGameModFilesScannerFactory, IGameModFileAnalyzerFactory
    {
        /// <summary>
        /// These maps are built once in the constructor and only read afterwards; each key is the
        /// GameId that the adapter reports about itself.
        /// </summary>
        private readonly Dictionary<GameId, IGameDetector> _gameDetectors;
        private readonly Dictionary<GameId, IGamePrerequisiteDetector> _gamePrerequisiteDetectors;
        private readonly Dictionary<GameId, IGameLauncher> _gameLaunchers;
        private readonly Dictionary<GameId, IModpackLauncher> _modpackLaunchers;
        private readonly Dictionary<GameId, IGameModFilesScanner> _gameLocalAddonScanners;
        private readonly Dictionary<GameId, IGameModFileAnalyzer> _gameLocalAddonExtractor;
        private readonly IGameLauncher _defaultGameLauncher;
        private readonly ILogger _logger;
        private readonly IConfiguredGames _configuredGames;

        /// <summary>
        /// ToDictionary throws ArgumentException if two adapters of one kind report the same
        /// GameId, so each game may register at most one adapter per kind.
        /// </summary>
        public GameAdapterFactory(ILogger logger, IEnumerable<IGameDetector> gameDetectors,
            IEnumerable<IGamePrerequisiteDetector> gamePrerequisiteDetectors, IEnumerable<IGameLauncher> gameLaunchers,
            IEnumerable<IModpackLauncher> modpackLaunchers, IEnumerable<IGameModFilesScanner> gameLocalAddonScanner,
            IEnumerable<IGameModFileAnalyzer> gameLocalAddonExtractor, IConfiguredGames configuredGames = null)
        {
            _logger = logger;
            // configuredGames may be absent; Create for scanners then yields null on a miss.
            _configuredGames = configuredGames;
            _gameDetectors = gameDetectors.ToDictionary(x => x.GameId);
            _gameLaunchers = gameLaunchers.ToDictionary(x => x.GameId);
            _modpackLaunchers = modpackLaunchers.ToDictionary(x => x.GameId);
            _gameLocalAddonScanners = gameLocalAddonScanner.ToDictionary(x => x.GameId);
            _gamePrerequisiteDetectors = gamePrerequisiteDetectors.ToDictionary(x => x.GameId);
            _gameLocalAddonExtractor = gameLocalAddonExtractor.ToDictionary(x => x.GameId);
            // Construction fails with KeyNotFoundException unless some registered launcher reports
            // GameId.Unknown; this is the fallback for every game without its own launcher.
            _defaultGameLauncher = _gameLaunchers[GameId.Unknown];
        }

        IGameDetector IGameDetectorFactory.Create(GameId gameId)
        {
            return _gameDetectors.TryGetValue(gameId, out var gameDetector) ? gameDetector : null;
        }

        IGameLauncher IGameLauncherFactory.Create(GameId gameId)
        {
            return _gameLaunchers.TryGetValue(gameId, out var gameLauncher)
                ? gameLauncher
                : _defaultGameLauncher;
        }

        IModpackLauncher IModpackLauncherFactory.Create(GameId gameId)
        {
            if (_modpackLaunchers.TryGetValue(gameId, out var modpackLauncher)) return modpackLauncher;

            // Unlike the other lookups, a miss here is logged as an error, and callers still get
            // null.
            _logger.Error($"Coulnd't find any launcher for game {gameId}");
            return null;
        }

        IGamePrerequisiteDetector IGamePrerequisiteDetectorFactory.Create(GameId gameId)
        {
            return _gamePrerequisiteDetectors.TryGetValue(gameId, out var gameDetector) ? gameDetector : null;
        }

        IGameModFilesScanner IGameModFilesScannerFactory.Create(GameId gameId)
        {
            // A scanner registered under the GameId wins over one that the configured games
            // provide.
            return _gameLocalAddonScanners.TryGetValue(gameId, out var addonScanner)
                ? addonScanner
                : _configuredGames?.GetModFilesScanner(gameId);
        }

        IGameModFileAnalyzer IGameModFileAnalyzerFactory.Create(GameId gameId)
        {
            return _gameLocalAddonExtractor.TryGetValue(gameId, out var addonScanner) ? addonScanner : null;
        }
    }
}
