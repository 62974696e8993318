using System;
using System.IO;
using System.Linq;

using Dratavo.Domain.Mods.Files;
using Dratavo.Domain.Mods.Files.Integrity;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Minecraft;
using Dratavo.TechService.Mods.Files.Integrity;

namespace Dratavo.TechService.Mods.Files
{
    /// <summary>
    /// Finds a copy of a Minecraft add-on file already installed in another game instance and
    /// returns its path only if it passes the hash check.
    /// </summary>
    public class ModFilePathFinder : IModFilePathFinder
    {
        private const int MinecraftGameId = 432;

        public ModFilePathFinder(
            ILogger logger, IGameInstanceRepository gameInstanceRepository, IModFileVerificationService modFileVerificationService)
        {
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _modFileVerificationService = modFileVerificationService;
        }

        private readonly ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IModFileVerificationService _modFileVerificationService;

        /// <summary>
        /// Tries to find an installed file in any game instance, except the one the file is being downloaded to.
        /// 
        /// Will only find installed files for Minecraft since World of Warcraft has specific needs.
        /// World of Warcraft files can only be installed in the WoW install directory, so the user's game instance
        /// will copy from that path, not need to copy from another game instance.
        /// </summary>
        /// <param name="id">This is the file ID that we're looking to find.</param>
        /// <param name="gameInstanceId">The game instance ID for the file being downloaded.</param>
        /// <param name="gameTypeID">The current game type ID for the file being downloaded.</param>
        public string FindFilePath(int id, Guid gameInstanceId, int gameTypeID)
        {
            // We only need to find installed files from other instances for Minecraft.
            // World of Warcraft files can only be installed in the WoW install directory, so the user's game
            // instance will copy from that path and doesn't need to be seeded from another game instance.
            if (gameTypeID != MinecraftGameId)
            {
                // A null result means no reusable file, the same as when nothing is found or
                // verification fails.
                return default;
            }

            var minecraftGameInstances = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>();

            // Takes the first matching file across instances in repository order; other copies are
            // not tried if this one fails verification.
            var installedModFile =
                // Ignore instances for the file being downloaded since we can't copy a file onto itself.
                minecraftGameInstances.Where(instance => instance.Guid != gameInstanceId)
                // Get the files installed in each of the user's game instances.
                .SelectMany(instance => instance.InstalledMods)
                // Find the file with the same ID.
                .FirstOrDefault(mod => mod.CurrentFile.Id == id);

            if (installedModFile == default)
            {
                return default;
            }

            var filePath = Path.Combine(installedModFile.FullPath.FullName, installedModFile.FileNameOnDisk);

            var verificationResult = _modFileVerificationService.VerifyFile(
                filePath, installedModFile.InstalledFile);

            // Any status other than Valid, including UnableToVerify when hashes are missing,
            // rejects the file rather than risk copying a bad one.
            if (verificationResult != VerificationStatus.Valid)
            {
                _logger.Warn(
                    $"File {installedModFile.FileNameOnDisk} failed the integrity check. Reason: {verificationResult}.");

                return default;
            }

            return filePath;
        }
    }
}
