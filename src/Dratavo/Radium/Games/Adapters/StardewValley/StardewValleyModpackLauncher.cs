/*
 * Starts Stardew Valley through the SMAPI launcher for a given modpack. Launch resolves the
 * launcher path inside the game install folder and loads the modpack. It then builds a
 * platform-specific argument string that points SMAPI at the modpack's mods directory and runs it
 * through the process runner. Each step throws if its input is missing or the platform is not
 * Windows, macOS or Linux.
 */
using Dratavo.Common.Extensions;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Launch;
using Dratavo.Domain.Platform;
using Dratavo.Logging;
using Dratavo.TechService.Processes;
using System;

namespace Dratavo.Radium.Games.Adapters.StardewValley {
    public class StardewValleyModpackLauncher : IModpackLauncher {
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IPlatformResolver _platformResolver;
        private readonly ILogger _logger;
        private readonly IProcessRunner _processRunner;

        public GameId GameId => GameId.StardewValley;

        public StardewValleyModpackLauncher(
            ILogger logger,
            IModpackInstanceRepository modpackInstanceRepository,
            IPlatformResolver platformResolver,
            IProcessRunner processRunner) {
            _logger = logger;
            _modpackInstanceRepository = modpackInstanceRepository;
            _platformResolver = platformResolver;
            _processRunner = processRunner;
        }
        
        public void Launch(string modpackId, string gameInstallPath) {
            // The launcher path is resolved before the modpack lookup, so an empty install path or
            // unrecognised platform fails without querying the repository.
            var exePath = GetFullSmapiExePath(gameInstallPath);
            if (exePath.IsNullOrEmpty()) {
                throw new Exception("Couldn't get SMAPI executable file");
            }

            var modpack = _modpackInstanceRepository.GetModpack(modpackId);
            if (modpack == null) {
                throw new Exception($"Modpack instance '{modpackId}' not found in database.");
            }

            var argumentsString = GetSmapiArguments(modpack);
            if (argumentsString.IsNullOrEmpty()) {
                throw new Exception("Unsupported OS, cancelling modpack launch");
            }

            _logger.Info($"Attempting to run '{exePath} {argumentsString}'");
            _processRunner.Run(exePath, argumentsString);
        }

        private string GetSmapiArguments(ModpackInstance modpackInstance) {
            // The null-conditional covers a modpack with no ModsDirectory; that case and an empty
            // FullName both throw below.
            var modsPath = modpackInstance.ModsDirectory?.FullName;
            if (modsPath.IsNullOrEmpty()) {
                throw new Exception($"Modpack instance '{modpackInstance.Id}' does not have a mods directory.");
            }

            if (_platformResolver.IsWindows()) {
                // Example: mods at C:\Mods\Pack1 give --mods-path "C:\Mods\Pack1", and the quotes
                // keep a path with spaces as one argument.
                return $"--mods-path \"{modsPath}\"";
            }

            if (_platformResolver.IsMacOS()) {
                // macOS and Linux put --no-terminal in front of the same --mods-path argument.
                return $"--no-terminal --mods-path \"{modsPath}\"";
            }

            if (_platformResolver.IsLinux()) {
                return $"--no-terminal --mods-path \"{modsPath}\"";
            }

            return null;
        }

        /// <summary>
        /// Mirrors the file names in StardewValleyConstants but builds them from literals. Returns
        /// null on an unrecognised platform, which Launch turns into an exception.
        /// </summary>
        private string GetFullSmapiExePath(string gameInstallPath) {
            if (gameInstallPath.IsNullOrEmpty()) {
                throw new Exception("Can't get smapi exe path, InstallPath does not exist.");
            }

            if (_platformResolver.IsWindows()) {
                return System.IO.Path.Combine(gameInstallPath, "StardewModdingAPI.exe");
            }
            if (_platformResolver.IsMacOS()) {
                return System.IO.Path.Combine(gameInstallPath, "StardewModdingAPI");
            }

            if (_platformResolver.IsLinux()) {
                return System.IO.Path.Combine(gameInstallPath, "StardewModdingAPI");
            }

            return null;
        }
    }
}
