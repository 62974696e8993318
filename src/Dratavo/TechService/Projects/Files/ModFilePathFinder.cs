/*
 * Looks for an intact copy of a mod file already installed in another Minecraft game instance so
 * it can be reused. For any game type other than the Minecraft id, it returns null. It scans every
 * Minecraft instance except the target one and takes the first installed mod whose current file id
 * matches. It then builds that mod's path on disk and returns it only when hash verification
 * reports Verified.
 */
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Minecraft;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games.Instance;
using System.IO;
using System.Linq;

namespace Dratavo.TechService.Projects.Files
{
    public class ModFilePathFinder : IModFilePathFinder
    {
        private const int MinecraftGameId = 432;

        private readonly ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IModFileVerificationService _modFileVerificationService;

        public ModFilePathFinder(ILogger logger, IGameInstanceRepository gameInstanceRepository,
            IModFileVerificationService modFileVerificationService)
        {
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _modFileVerificationService = modFileVerificationService;
        }
        /// <summary>
        /// id is compared with each installed mod's current file id. gameInstanceId names the
        /// instance being installed into and is excluded from the search.
        /// </summary>
        public string FindFilePath(int id, System.Guid gameInstanceId, int gameTypeID)
        {
            // Assumption: file hash should be the same for rest of files, no need to worry about different game instance types

            if (gameTypeID != MinecraftGameId)
                return null;

            // Only the first match in repository order is checked. If that copy fails
            // verification, the method returns null rather than trying other instances.
            AddonInstance modInstance = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>()
                .Where(instance => instance.Guid != gameInstanceId)
                .SelectMany(instance => instance.InstalledMods)
                .FirstOrDefault(mod => mod.CurrentFile.Id == id);

            if (modInstance == null)
                return null;

            string filePath = Path.Combine(modInstance.ModFolderDir.FullName, modInstance.FileNameOnDisk);
            // When InstalledFile is null, null is passed into FileHashes. Any status other than
            // Verified, including one for missing hashes, leads to a null result.
            VerificationStatus verificationStatus = _modFileVerificationService.VerifyFile(
                filePath,
                new FileHashes(modInstance.InstalledFile?.Hashes));

            if (verificationStatus != VerificationStatus.Verified)
            {
                _logger.Warn($"File {modInstance.FileNameOnDisk} failed the integrity check. Reason: {verificationStatus}.");
                return null;
            }

            return filePath;
        }
    }
}
