/*
 * Downloads the project's default file as a zip to a temporary file and extracts it into a new
 * folder under the temp path. It checks the zip against the default file's hashes and throws an
 * integrity exception if the check does not pass. It then walks the extracted subfolders and runs
 * the platform's SMAPI installer from each leading folder whose name contains Installer. Each
 * installer is started through the process runner with install, no-prompt and game-path arguments.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Common.IO;
using Dratavo.Compression.Zip;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Settings.System;
using Dratavo.TechService.Processes;

namespace Dratavo.Games.StardewValley.Prerequisites
{
    internal class SmapiInstaller : ISmapiInstaller
    {
        private readonly ILogger _logger;
        private readonly IFileDownloadService _fileDownloadService;
        private readonly IModFileVerificationService _modFileVerificationService;
        private readonly IProcessRunner _processRunner;
        private readonly IPlatformResolver _platformResolver;

        public SmapiInstaller(ILogger logger,
                              IFileDownloadService fileDownloadService,
                              IModFileVerificationService modFileVerificationService,
                              IProcessRunner processRunner,
                              IPlatformResolver platformResolver)
        {
            _logger = logger;
            _fileDownloadService = fileDownloadService;
            _modFileVerificationService = modFileVerificationService;
            _processRunner = processRunner;
            _platformResolver = platformResolver;
        }

        /// <summary>
        /// Installs SMAPI for this instance
        /// </summary>
        public async Task InstallAsync(IGameInstance gameInstance, Project project)
        {
            // Download the zip file
            var downloadUri = new Uri(project.DefaultFile.DownloadUrl);
            var zippedFilename = Utility.GetNextTempfile(".zip");

            await _fileDownloadService.DownloadAsync(downloadUri, zippedFilename, null, CfCore.AkHeaders());

            // Extract the zip file
            var unzippedFolder = System.IO.Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString());

            ZipUtils.ExtractZipWithExecutables(new FileInfo(zippedFilename), new DirectoryInfo(unzippedFolder), null);

            // The downloaded zip is verified, not the extracted folder, and any status other than
            // Verified counts as a failure.
            var verificationStatus = _modFileVerificationService.VerifyFile(zippedFilename, new FileHashes(project.DefaultFile?.Hashes));

            if (verificationStatus != VerificationStatus.Verified)
            {
                _logger.Error($"File {unzippedFolder} failed the integrity check. Aborting mod {project?.Name} - ({project.Id}) installation");
                throw new ModFileIntegrityCheckFailedException("Mod file integrity check failed"); 
            }

            // Trimming a trailing separator keeps the quoted value from ending in a backslash
            // right before its closing quote, which Windows argument parsing reads as an escaped
            // quote. Example: C:\Games\Stardew\ becomes C:\Games\Stardew.
            var installPath = gameInstance.InstallPath.TrimEnd(new char[] { Path.DirectorySeparatorChar });

            // Run the installer executable
            foreach (var subDirectoryPath in Directory.EnumerateDirectories(unzippedFolder))
            {
                // The name match ignores case, so installer, Installer and INSTALLER all qualify.
                var subDirectory = new DirectoryInfo(subDirectoryPath);

                // Stop at the first folder that isn't an installer folder
                if (subDirectory.Name.IndexOf("Installer", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    // Directory enumeration order comes from the file system. If the first folder
                    // listed does not match, no installer runs and the method returns normally.
                    break;
                }

                // The helper returns null only on an unsupported platform, and the path it builds
                // is not checked for existence before the run.
                var installerFile = GetSmapiInstallerFile(subDirectory);
                if (installerFile == null)
                {
                    throw new Exception("Couldn't get installerFile for Smapi");
                }

                // Example: install path /games/sv gives --install, --no-prompt, --game-path and
                // "/games/sv" with the quotes kept inside the value.
                var arguments = new[] { "--install", "--no-prompt", "--game-path", $"\"{installPath}\"" };

                _logger.Info($"Attempting to run '{installerFile} {string.Join(" ", arguments)}'");

                // One process run is issued for each matching installer folder, with an empty
                // string passed where the launcher passes the game install path.
                _processRunner.Run(new RunProcessCommand(installerFile, arguments, "", true, false, true));
            }
        }

        /// <summary>
        /// Each platform's installer sits under internal and then a platform folder inside the
        /// installer folder, with the .exe extension only on Windows. Other platforms get null,
        /// which makes InstallAsync throw.
        /// </summary>
        private string GetSmapiInstallerFile(DirectoryInfo subDirectory)
        {
            if (_platformResolver.IsWindows())
            {
                return Path.Combine(subDirectory.FullName, "internal", "windows", "SMAPI.Installer.exe");
            }

            if (_platformResolver.IsMacOS())
            {
                return Path.Combine(subDirectory.FullName, "internal", "macOS", "SMAPI.Installer");
            }

            if (_platformResolver.IsLinux())
            {
                return Path.Combine(subDirectory.FullName, "internal", "linux", "SMAPI.Installer");
            }

            return null;
        }
    }
}
