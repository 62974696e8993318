/*
 * Checks a game instance for SMAPI by looking for the platform's executable and the internal
 * folder in its install path. GetMissingPrerequisites loads the instance by id and returns a list
 * that holds SMAPI when either check fails and is empty otherwise. The project prerequisites
 * service calls it before deciding whether to install. The interface's Detect method does nothing
 * in this class.
 */
using System.Collections.Generic;
using System.IO;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Games.Instance;

namespace Dratavo.Games.StardewValley.Prerequisites
{
    public class PrerequisiteDetector : IGamePrerequisiteDetector
    {
        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IPlatformResolver _platformResolver;

        public PrerequisiteDetector(ILogger logger,
                                    IFileSystemService fileService,
                                    IGameInstanceRepository gameInstanceRepository,
                                    IPlatformResolver platformResolver)
        {
            _logger = logger;
            _fileSystemService = fileService;
            _gameInstanceRepository = gameInstanceRepository;
            _platformResolver = platformResolver;
        }

        public GameId GameId => GameId.StardewValley;

        public void Detect(string gameInstanceId)
        {
        }

        /// <summary>
        /// The repository result is used without a null check, so the id must name an existing game
        /// instance.
        /// </summary>
        internal IEnumerable<ProjectPrerequisite> GetMissingPrerequisites(string gameInstanceId)
        {
            var gameInstance = _gameInstanceRepository.Get(gameInstanceId);
            // The enum has a single member and there is one Add below, so the list holds at most
            // one entry.
            var prerequisites = new List<ProjectPrerequisite>();

            if (!HasSmapi(gameInstance))
            {
                prerequisites.Add(ProjectPrerequisite.SMAPI);
            }

            return prerequisites;
        }

        /// <summary>
        /// Any platform other than macOS or Linux falls through to the Windows file name. The
        /// executable is checked before the folder, so only the first missing item is logged and
        /// the folder is not probed when the file is absent.
        /// </summary>
        private bool HasSmapi(IGameInstance gameInstance)
        {
            string exePath;

            if (_platformResolver.IsMacOS())
            {
                exePath = Path.Combine(gameInstance.InstallPath, Constants.SMAPIMacOSFileName);
            }
            else if (_platformResolver.IsLinux())
            {
                exePath = Path.Combine(gameInstance.InstallPath, Constants.SMAPILinuxFileName);
            }
            else
            {
                exePath = Path.Combine(gameInstance.InstallPath, Constants.SMAPIWindowsFileName);
            }

            // SMAPI also needs its internal folder in the game directory.
            string internalFolderPath = Path.Combine(gameInstance.InstallPath, Constants.SMAPIInternalFolder);

            if (!_fileSystemService.FileExists(exePath))
            {
                // Missing SMAPI is logged at info level because the caller treats it as a
                // prerequisite to install rather than as an error.
                _logger.Info($"Missing the SMAPI prerequisites. File {exePath} does not exist.", null);
                return false;
            }

            if (!_fileSystemService.FolderExists(internalFolderPath))
            {
                _logger.Info($"Missing the SMAPI prerequisites. Folder {internalFolderPath} does not exist", null);
                return false;
            }

            return true;
        }
    }
}
