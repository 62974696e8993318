/*
 * Starts the game through SMAPI for one modpack. Launch resolves the SMAPI executable under the
 * game install path for the current platform and loads the modpack instance from the repository.
 * It then builds platform-specific arguments that point SMAPI at that instance's mods directory,
 * records the play on the instance and saves the repository before it starts the process. Each
 * failing step throws. If the executable, the modpack, its mods directory or a supported platform
 * is missing, play stats are not updated and no process starts.
 */
using System;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Launch;
using Dratavo.Domain.Platform;
using Dratavo.Logging;
using Dratavo.Radium.Modpacks;
using Dratavo.TechService.Processes;
using IO = System.IO;
using Dratavo.Domain.IO;

namespace Dratavo.Games.StardewValley.Modpack
{
    public class ModpackLauncher : IModpackLauncher
    {
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IPlatformResolver _platformResolver;
        private readonly ILogger _logger;
        private readonly IProcessRunner _processRunner;

        public GameId GameId => GameId.StardewValley;

        public ModpackLauncher(ILogger logger,
                               IModpackInstanceRepository modpackInstanceRepository,
                               IPlatformResolver platformResolver,
                               IProcessRunner processRunner)
        {
            _logger = logger;
            _modpackInstanceRepository = modpackInstanceRepository;
            _platformResolver = platformResolver;
            _processRunner = processRunner;
        }

        /// <summary>
        /// Throws when the install path is null or empty. Windows is checked first, then macOS,
        /// then Linux. Any other platform gets null, which Launch turns into an exception.
        /// </summary>
        private string GetFullSmapiExePath(string gameInstallPath)
        {
            if (gameInstallPath.IsNullOrEmpty())
            {
                throw new Exception("Can't get smapi exe path, InstallPath does not exist.");
            }

            if (_platformResolver.IsWindows())
            {
                return IO.Path.Combine(gameInstallPath, Constants.SMAPIWindowsFileName);
            }

            if (_platformResolver.IsMacOS())
            {
                return IO.Path.Combine(gameInstallPath, Constants.SMAPIMacOSFileName);
            }

            if (_platformResolver.IsLinux())
            {
                return IO.Path.Combine(gameInstallPath, Constants.SMAPILinuxFileName);
            }

            return null;
        }

        /// <summary>
        /// Windows gets only the mods-path pair, while macOS and Linux get the same list with
        /// --no-terminal in front. Other platforms get null, which Launch reports as an unsupported
        /// OS. Example: mods directory /x/Mods on Linux yields --no-terminal, --mods-path and
        /// "/x/Mods" with the quotes kept inside the value.
        /// </summary>
        private string[] GetSmapiArguments(ModpackInstance modpackInstance)
        {
            // The null-conditional gives null when the instance has no ModsDirectory, and the
            // check below treats that the same as an empty path.
            var modPath = modpackInstance.ModsDirectory?.FullName;

            if (modPath.IsNullOrEmpty())
            {
                throw new Exception($"Modpack instance '{modpackInstance.Id}' does not have a mods directory.");
            }

            if (_platformResolver.IsWindows())
            {
                return new []{"--mods-path", $"\"{modPath}\"" };
            }

            if (_platformResolver.IsMacOS())
            {
                return new []{"--no-terminal", "--mods-path", $"\"{modPath}\"" };
            }

            if (_platformResolver.IsLinux())
            {
                return new []{"--no-terminal", "--mods-path", $"\"{modPath}\"" };
            }

            return null;
        }

        public void Launch(string modpackId, string gameInstallPath)
        {
            var smapiFullPath = GetFullSmapiExePath(gameInstallPath);

            // The path can only be null here on an unsupported platform, because an empty install
            // path has already thrown inside GetFullSmapiExePath.
            if (smapiFullPath.IsNullOrEmpty())
            {
                throw new Exception("Couldn't get SMAPI executable file");
            }

            var modpackInstance = _modpackInstanceRepository.GetModpack(modpackId);

            if (modpackInstance == null)
            {
                throw new Exception($"Modpack instance '{modpackId}' not found in database.");
            }

            var smapiArguments = GetSmapiArguments(modpackInstance);

            if (smapiArguments == null)
            {
                throw new Exception("Unsupported OS, cancelling modpack launch");
            }

            _logger.Info($"Attempting to run '{smapiFullPath} {string.Join(" ", smapiArguments)}'");

            // Play stats are updated and saved before the process starts, so they count the launch
            // attempt even if starting the process then throws.
            modpackInstance.SetLastPlayed(DateTime.Now);
            modpackInstance.SetPlayedCount(modpackInstance.PlayedCount + 1);

            _modpackInstanceRepository.SaveToDisk();

            // The install path used to locate SMAPI is passed to the command again here.
            _processRunner.Run(new RunProcessCommand(smapiFullPath, smapiArguments, gameInstallPath, false, true, false));
        }
    }
}
