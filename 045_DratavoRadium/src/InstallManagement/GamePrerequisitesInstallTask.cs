using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Compression.Zip;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Mods.Files;
using Dratavo.Domain.Mods.Files.Integrity;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.Installation;
using Dratavo.Radium.Mods;

namespace Dratavo.Radium.InstallManagement
{
    /// <summary>
    /// An install task that is used to install a game's prerequistes
    /// </summary>
    public class GamePrerequisitesInstallTask : BaseInstallTask
    {
        public delegate GamePrerequisitesInstallTask Factory(IInstallTask parentInstallTask, GameId gameId, string guid);

        private readonly GameId _gameId;
        private readonly string _guid;

        private readonly IInstalledModRepository _installedModRepository;
        private readonly IModFileVerificationService _modFileVerificationService;
        private readonly IGamePrerequisitesService _gamePrerequisitesService;
        private readonly ILogger _logger;

        public GamePrerequisitesInstallTask(ILogger logger, IInstalledModRepository installedModRepository, IModFileVerificationService modFileVerificationService, IGamePrerequisitesService gamePrerequisitesService,
            IInstallTask parentInstallTask, GameId gameId, string guid) : base(parentInstallTask)
        {
            _logger = logger;
            _installedModRepository = installedModRepository;
            _modFileVerificationService = modFileVerificationService;
            _gamePrerequisitesService = gamePrerequisitesService;
            _gameId = gameId;
            _guid = guid;
        }

        /// <inheritdoc />
        public override async Task<object> RunAsync()
        {
            try
            {
                Dictionary<GameId, string> extractedPrerequisitesFolders = new Dictionary<GameId, string>();

                IEnumerable<int> prerequisiteIds = _gamePrerequisitesService.GetPrerequisites(_gameId);
                foreach (int prerequisiteId in prerequisiteIds)
                {
                    _logger.Info($"Found prerequisite: {prerequisiteId} for game {_gameId}");

                    BrowsableAddon addon = _installedModRepository.GetAddonById(prerequisiteId, true);
                    Uri downloadUrl = ModDownloadUrlBuilder.Build(addon.DefaultFile.DownloadUrl);

                    // Download prerequesite to temp location
                    string zippedFilename = Utility.GetNextTempfile(".zip");
                    await DownloadAsync(downloadUrl, zippedFilename);

                    // Unzip prerequesite
                    string unzippedFolder = Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString()); // folder name will be UniqueNumber
                    ZipUtils.ExtractZipWithExecutables(new FileInfo(zippedFilename), new DirectoryInfo(unzippedFolder));

                    // Verify file integrity
                    var verificationStatus = _modFileVerificationService.VerifyFile(zippedFilename, addon.DefaultFile);
                    if (verificationStatus != Dratavo.TechService.Mods.Files.Integrity.VerificationStatus.Success)
                    {
                        _logger.Error($"File {unzippedFolder} failed the integrity check. Aborting mod {addon?.Name} - ({addon?.ModID}) installation");
                        throw new ModFileIntegrityCheckFailedException("Mod file integrity check failed");
                    }

                    extractedPrerequisitesFolders.Add(_gameId, unzippedFolder);
                }

                await _gamePrerequisitesService.InstallPrerequisites(_guid, _gameId, extractedPrerequisitesFolders);

                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                Logger.Error($"An error occured while trying to run GamePrerequisitesInstallTask. Error: {e.Message}");
                throw;
            }
        }
    }
}
