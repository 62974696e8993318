using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Launch;
using Dratavo.Domain.Platform;
using Dratavo.Logging;
using Dratavo.Platform.Adapter.Games;
using Dratavo.Radium.Games.Instance;

namespace Dratavo.Radium.Games.Adapters.Default
{
    internal partial class DefaultGameLauncher : IGameLauncher
    {
        protected readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IPlatformResolver _platformResolver;
        public virtual GameId GameId => GameId.Unknown;

        public DefaultGameLauncher(IGameInstanceRepository gameInstanceRepository, IPlatformResolver platformResolver)
        {
            _gameInstanceRepository = gameInstanceRepository;
            _platformResolver = platformResolver;
        }

        /// <summary>
        /// An unknown instance id returns false rather than throwing.
        /// </summary>
        public virtual bool Launch(string gameInstanceId) {
            var gameInstance = _gameInstanceRepository.Get(gameInstanceId);
            if (gameInstance == null) return false;

            return LaunchGame(gameInstance);
        }

        /// <summary>
        /// A missing launcher file and an exception from GameLauncher.Launch are both logged and
        /// returned as false. True means only that Launch returned without throwing.
        /// </summary>
        protected bool LaunchGame(IGameInstance gameInstance) {
            var game = gameInstance.Game;
            var installPath = gameInstance.InstallPath;
            // Game may be null, which passes null files and so gives no launcher path.
            var launcherPath = GetLauncherPath(gameInstance.Game?.GameFiles, installPath
            );

            if (string.IsNullOrEmpty(launcherPath))
            {
                Logger.Error($@"No valid launcher found for game ""{game?.Name}"".");
                return false;
            }
            try
            {
                GameLauncher.Launch(launcherPath, installPath);
                return true;
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, $@"Failed to launch game ""{game?.Name}"".",
                    new {GameId = game?.Id ?? default, InstallPath = installPath, LauncherPath = launcherPath});
                return false;
            }
        }

        /// <summary>
        /// Returns the first existing file for the current platforms, preferring Launcher, then
        /// Game, then Generic, in configured order within each kind. A missing launcher but
        /// present executable yields the executable's path.
        /// </summary>
        private string GetLauncherPath(IEnumerable<GameFile> files, string installPath) {
            if (files == null) return null;

            // The copy lets the three filters below each read the input without enumerating a lazy
            // source again.
            var gameFiles = new List<GameFile>(files);

            // Check if this game doesn't have any files configured
            if (gameFiles.Count == 0) return null;

            // Get supported platforms arrays
            var platforms = GetCurrentPlatformTypes();

            // Get a list of supported launchers.
            var launchers = new List<GameFile>();
            foreach (var file in gameFiles)
            {
                if (platforms.Contains(file.PlatformType) && file.FileType == GameFileType.Launcher)
                    launchers.Add(file);
            }

            // Get a list of supported executables
            var executables = new List<GameFile>();
            foreach (var file in gameFiles)
            {
                if (platforms.Contains(file.PlatformType) && file.FileType == GameFileType.Game)
                    executables.Add(file);
            }

            // Get a list of any supported files
            var other = new List<GameFile>();
            foreach (var file in gameFiles)
            {
                if (platforms.Contains(file.PlatformType) && file.FileType == GameFileType.Generic)
                    other.Add(file);
            }

            // The array order is the preference order. Files of any other type are never chosen.
            var paths = new[] { launchers, executables, other };
            foreach (var path in paths)
            {
                foreach (var file in path)
                {
                    // FileName is taken as relative to installPath. Path.Combine returns a rooted
                    // FileName unchanged.
                    var filepath = Path.Combine(installPath, file.FileName);
                    if (FileExists(filepath)) return filepath;
                }
            }

            return null;
        }

        /// <summary>
        /// Null or empty counts as missing.
        /// </summary>
        private bool FileExists(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;

            if (_platformResolver.IsMacOS() || _platformResolver.IsLinux())
            {
                // Will return false if we're looking at a launcher app in Max OSX but the file can still exist
                return File.Exists(path) || Directory.Exists(path);
            }

            return File.Exists(path);
        }
    }
}
