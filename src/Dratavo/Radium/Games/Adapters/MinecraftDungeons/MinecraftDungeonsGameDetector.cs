/*
 * Detects a Minecraft Dungeons install by asking two path finders for candidate folders, launcher
 * settings first and Steam libraries second. It accepts the first folder that contains
 * Dungeons.exe. Detect returns NotDetected at once on macOS, and also when no candidate matches.
 * DetectByPath can also be called directly to check a single folder.
 */
using System.Collections.Generic;
using System.IO;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Detection;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using Dratavo.Logging;

namespace Dratavo.Radium.Games.Adapters.MinecraftDungeons
{
    internal class MinecraftDungeonsGameDetector : IGameDetector
    {
        private readonly ILogger _logger;
        private readonly IPlatformResolver _platformResolver;
        private readonly IFileSystemService _fileSystemService;
        private readonly IMinecraftDungeonsLauncherGamePathFinder _minecraftDungeonsLauncherGamePathFinder;
        private readonly IMinecraftDungeonsSteamGamePathFinder _minecraftDungeonsSteamGamePathFinder;

        public MinecraftDungeonsGameDetector(ILogger logger,
            IPlatformResolver platformResolver,
            IFileSystemService fileService,
            IMinecraftDungeonsLauncherGamePathFinder minecraftDungeonsLauncherGamePathFinder,
            IMinecraftDungeonsSteamGamePathFinder minecraftDungeonsSteamGamePathFinder)
        {
            _logger = logger;
            _platformResolver = platformResolver;
            _fileSystemService = fileService;
            _minecraftDungeonsLauncherGamePathFinder = minecraftDungeonsLauncherGamePathFinder;
            _minecraftDungeonsSteamGamePathFinder = minecraftDungeonsSteamGamePathFinder;
        }

        public GameId GameId => GameId.MinecraftDungeons;

        public GameDetectionResult Detect() {
            //Module not provide macOS support.
            if (_platformResolver.IsMacOS()) return GameDetectionResult.NotDetected();

            // Candidates are tried in order, so a folder from the launcher wins over a Steam one
            // when both hold the game.
            foreach (var searchPath in GetSearchPaths()) {
                var detectResult = DetectByPath(searchPath);
                if (detectResult.IsDetected) return detectResult;
            }

            return GameDetectionResult.NotDetected();
        }

        /// <summary>
        /// The result carries the folder, not the exe path: for folder X it checks X combined with
        /// Dungeons.exe and returns a result for X.
        /// </summary>
        public GameDetectionResult DetectByPath(string path) {
            var fullGameExeFilePath = Path.Combine(path, "Dungeons.exe");

            if (!_fileSystemService.FileExists(fullGameExeFilePath))
            {
                // Each missing candidate is logged at Info, so a normal search may log several
                // misses before it finds a match.
                _logger.Info($"File {fullGameExeFilePath} does not exist. " + "Minecraft Dungeons is not detected.");
                return GameDetectionResult.NotDetected();
            }

            return new GameDetectionResult(path);
        }

        private IEnumerable<string> GetSearchPaths() {
            var searchPaths = new List<string>();
            // Both finders run before any folder is checked, so Steam is queried even when the
            // launcher folder would match.
            var searchPathsFromLauncher = _minecraftDungeonsLauncherGamePathFinder.Find();
            var searchPathsFromSteam = _minecraftDungeonsSteamGamePathFinder.Find();

            searchPaths.AddRange(searchPathsFromLauncher);
            searchPaths.AddRange(searchPathsFromSteam);

            return searchPaths;
        }
    }
}
