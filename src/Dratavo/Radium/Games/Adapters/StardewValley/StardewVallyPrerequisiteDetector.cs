using System.IO;
using Dratavo.Common.IO;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Platform;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Games.Specs;

namespace Dratavo.Radium.Games.Adapters.StardewValley
{
    /// <summary>
    /// Class that provides functionality to detect prerequisites for StardewVally
    /// </summary>
    internal class StardewVallyPrerequisiteDetector : IGamePrerequisiteDetector, IGameSpecific
    {
        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;
        private readonly IPlatformResolver _platformResolver;

        /// <summary>
        /// Initializes a new instance of <see cref="StardewVallyPrerequisiteDetector"/>
        /// </summary>
        /// <param name="logger">Logger to write log lines to.</param>
        /// <param name="fileService">File service for file system interaction.</param>
        /// <param name="platformResolver">Resolver for the current operating system.</param>
        public StardewVallyPrerequisiteDetector(ILogger logger, IFileSystemService fileService, IPlatformResolver platformResolver)
        {
            _logger = logger;
            _fileSystemService = fileService;
            _platformResolver = platformResolver;
        }

        /// <inheritdoc />
        public GameId GameId => GameId.StardewValley;

        /// <inheritdoc />
        public void Detect(string path)
        {
            string smapiExecutableFile;
            // Linux uses the same extensionless executable name as macOS; any other platform
            // falls through to the Windows executable name.
            if (_platformResolver.IsMacOS() || _platformResolver.IsLinux())
            {
                smapiExecutableFile = Path.Combine(path, StardewValleySpecs.SMAPIMacOSFileName);
            }
            else
            {
                smapiExecutableFile = Path.Combine(path, StardewValleySpecs.SMAPIWindowsFileName);
            }
            // The internal folder name is the same on every platform, unlike the executable.
            var smapiFolder = Path.Combine(path, StardewValleySpecs.SMAPIInternalFolder);

            // The executable is checked before the folder, so when both are missing only the file
            // failure is reported.
            if (!_fileSystemService.FileExists(smapiExecutableFile))
            {
                _logger.Info($"File {smapiExecutableFile} does not exist. StardewVally will not be launched.");
                // Both failures carry the same reason, so callers cannot tell a missing file from
                // a missing folder by reason alone.
                throw new PrerequisiteFailedException("Stardew Valley Prerequisite file is not found", InstallTaskErrorReason.SMAPINotFound);
            }

            if (!_fileSystemService.FolderExists(smapiFolder))
            {
                _logger.Info($"Folder {smapiFolder} does not exist. StardewVally will not be launched.");
                throw new PrerequisiteFailedException("Stardew Valley Prerequisite folder is not found", InstallTaskErrorReason.SMAPINotFound);
            }
        }
    }
}
