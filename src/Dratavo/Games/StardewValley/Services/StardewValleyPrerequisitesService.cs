/*
 * Runs the SMAPI installer against a game instance's install folder once the SMAPI package has
 * been extracted. InstallPrerequisites looks up the instance by guid and picks the extracted
 * folder for this GameId. It hands both to InstallSmapi, which walks the extracted folder's
 * subdirectories and runs the platform-specific installer through the process runner. Errors are
 * logged and rethrown to the caller.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;
using Dratavo.TechService.Processes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.Games.StardewValley.Services {
    public class StardewValleyPrerequisitesService : IConcreteGamePrerequisitesService {
        private readonly IProcessRunner _processRunner;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IPlatformResolver _platformResolver;
        private readonly ILogger _logger;
        public GameId GameId { get; set; } = GameId.StardewValley;

        /// <summary>
        /// Project ids this service installs for the game; it holds the single SMAPI id from
        /// StardewValleyConstants.
        /// </summary>
        public IEnumerable<int> GamePrerequisites { get; set; } = new[] { StardewValleyConstants.kSmapiProjectId };

        public StardewValleyPrerequisitesService(IProcessRunner processRunner, IGameInstanceRepository gameInstanceRepository, IPlatformResolver platformResolver, ILogger logger) {
            _processRunner = processRunner;
            _gameInstanceRepository = gameInstanceRepository;
            _platformResolver = platformResolver;
            _logger = logger;
        }

        /// <summary>
        /// prerequisiteExtractedFolder must have an entry for this service's GameId. A missing key
        /// throws KeyNotFoundException, which is logged and rethrown like any other failure.
        /// </summary>
        public async Task InstallPrerequisites(string guid, Dictionary<GameId, string> prerequisiteExtractedFolder) {
            try {
                var instance = _gameInstanceRepository.Get(guid);

                // An unknown guid is not an error here: it is logged and the method completes
                // without installing anything.
                if (instance == null) {
                    _logger.Info($"Game instance {guid} could not be found");
                    return;
                }

                // TrimEnd strips trailing separators before the path is passed as --game-path,
                // e.g. "/games/Stardew/" becomes "/games/Stardew" on Linux.
                await InstallSmapi(instance.InstallPath.TrimEnd(Path.DirectorySeparatorChar), prerequisiteExtractedFolder[GameId]);
            }catch(Exception ex) {
                _logger.Error(ex, $"An error has occurred while installing game {GameId} prerequisites. Error: {ex.Message}");
                throw;
            }
        }

        private Task InstallSmapi(string installPath, string installerPath) {
            var subDirectories = Directory.GetDirectories(installerPath);

            foreach (var directory in subDirectories) {
                var subDirectory = new DirectoryInfo(directory);
                if (subDirectory.Name.IndexOf("Installer", StringComparison.OrdinalIgnoreCase) < 0) {
                    return Task.CompletedTask;
                }

                var filePath = GetSmapiInstallerFile(subDirectory);
                if(filePath == null) {
                    throw new Exception("Couldn't get installerFile for Smapi");
                }
                
                // This string is used only for the log line. The process gets the same values as
                // separate arguments below, with installPath unquoted.
                var arguments = $"--install --no-prompt --game-path \"{installPath}\"";
                _logger.Info($"Attempting to run '{filePath} {arguments}'");
                _processRunner.Run(new RunProcessCommand(filePath, new[] { "--install", "--no-prompt", "--game-path", installPath }));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds subdirectory/internal/platform/SMAPI.Installer, with .exe on Windows, without
        /// checking that the file exists. Returns null on an unrecognised platform, which
        /// InstallSmapi turns into an exception.
        /// </summary>
        private string GetSmapiInstallerFile(DirectoryInfo subDirectory) {
            if (_platformResolver.IsWindows()) {
                return Path.Combine(subDirectory.FullName, "internal", "windows", "SMAPI.Installer.exe");
            }

            if (_platformResolver.IsMacOS()) {
                return Path.Combine(subDirectory.FullName, "internal", "macOS", "SMAPI.Installer");
            }

            if (_platformResolver.IsLinux()) {
                return Path.Combine(subDirectory.FullName, "internal", "linux", "SMAPI.Installer");
            }

            return null;
        }
    }
}
