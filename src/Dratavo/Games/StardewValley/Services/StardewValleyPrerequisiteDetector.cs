/*
 * Checks that a Stardew Valley install folder contains the SMAPI launcher file for the current
 * platform and the SMAPI internal folder. When either is missing it logs the fact and throws
 * PrerequisiteFailedException with reason PrerequisiteNotFound. Detect returns normally only when
 * both exist, so callers treat the exception as the failure signal.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using System.IO;

namespace Dratavo.Games.StardewValley.Services {
    public class StardewValleyPrerequisiteDetector : IGamePrerequisiteDetector {
        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;
        private readonly IPlatformResolver _platformResolver;

        public StardewValleyPrerequisiteDetector(ILogger logger, IFileSystemService fileService, IPlatformResolver platformResolver) {
            _logger = logger;
            _fileSystemService = fileService;
            _platformResolver = platformResolver;
        }

        public GameId GameId => GameId.StardewValley;

        /// <summary>
        /// Path is the game install folder, and both checks are made against entries directly
        /// inside it.
        /// </summary>
        public void Detect(string path) {
            var exeFileName = "";
            // Linux is checked for its own file name, without the Windows extension.
            if (_platformResolver.IsMacOS()) {
                exeFileName = Path.Combine(path, StardewValleyConstants.SMAPIMacOSFileName);
            }else if (_platformResolver.IsLinux()) {
                exeFileName = Path.Combine(path, StardewValleyConstants.SMAPILinuxFileName);
            }else{
                // Any platform the resolver reports as neither macOS nor Linux ends up here and is
                // checked for the .exe name.
                exeFileName = Path.Combine(path, StardewValleyConstants.SMAPIWindowsFileName);
            }
            var internalFilePath = Path.Combine(path, StardewValleyConstants.SMAPIInternalFolder);

            // The file is checked before the folder, so when both are missing only the file error
            // is logged and thrown.
            if (!_fileSystemService.FileExists(exeFileName)) {
                _logger.Info($"File {exeFileName} does not exist. StardewVally will not be launched.");
                throw new PrerequisiteFailedException("Stardew Valley Prerequisite file is not found",
                    InstallTaskErrorReason.PrerequisiteNotFound);
            }

            if (!_fileSystemService.FolderExists(internalFilePath)) {
                _logger.Info($"Folder {internalFilePath} does not exist. StardewVally will not be launched.");
                throw new PrerequisiteFailedException("Stardew Valley Prerequisite folder is not found",
                    InstallTaskErrorReason.PrerequisiteNotFound);
            }
        }
    }
}
