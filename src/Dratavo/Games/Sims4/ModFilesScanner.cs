/*
 * Keeps a game instance's cached scan results for one category section in step with the files on
 * disk. Cached results for the section that failed, lack a full folder name, or point at a file
 * that no longer exists are dropped first. Every file under the section directory, searched
 * recursively, is then checked in parallel, with the job count taken from settings. Files with
 * unsupported extensions are skipped. A file with no cached result or an expired one is scanned
 * again, and the result is stored under the file's path relative to the section. The game
 * instance's scan-result methods are called from several threads at once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Settings;
using Dratavo.Radium;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Logging;

namespace Dratavo.Games.Sims4
{
    internal class ModFilesScanner : BaseScanner, IGameModFilesScanner, IGameSpecific
    {

        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;
        private readonly ISettingsRepository _settingsRepository;

        public GameId GameId => (GameId)TS4Constants.kTS4GameID;

        public ModFilesScanner(ILogger logger,
            IFileSystemService fileService,
            ISettingsRepository settingsRepository)
        {
            _logger = logger;
            _fileSystemService = fileService;
            _settingsRepository = settingsRepository;
        }

        public override GameSectionPackageMapPackageType PackageType => GameSectionPackageMapPackageType.Mods;

        public override bool EnforcePackageType
        {
            get => false;
        }

        /// <summary>
        /// True only for a non-null section whose GameId equals the game's id constant.
        /// </summary>
        public bool SupportsCategoryClass(CategorySection categorySection)
        {
            if (categorySection == null)
            {
                return false;
            }

            return categorySection.GameId == TS4Constants.kTS4GameID;
        }

        public void ScanForModFiles(IDomainGameInstance domainGameInstance, CategorySection categorySection)
        {
            // The type pattern fails both for null and for an instance that is not an
            // IGameInstance, and both cases throw ArgumentNullException.
            if (!(domainGameInstance is IGameInstance gameInstance))
            {
                throw new ArgumentNullException("gameInstance");
            }

            // A missing section or directory is only logged; cached results are left untouched.
            if (categorySection == null ||
                 categorySection.Directory == null)
            {
                _logger.Warn($"One of {gameInstance?.Name} directory does not exist. Unable to detect mods in that folder");
                return;
            }

            if (!_fileSystemService.FolderExists(categorySection.Directory.FullName))
            {
                _logger.Warn($"Game instance {gameInstance?.Name} folder {categorySection.Directory.FullName} does not exist. Unable to detect mods in that folder");
                return;
            }

            // Runs before the loop, so results for deleted files or failed scans are gone and
            // those files count as unscanned below.
            RemoveInvalidScanResults(categorySection, gameInstance);

            var files = _fileSystemService.GetFiles(categorySection.Directory, "*.*", SearchOption.AllDirectories);
            // Becomes MaxDegreeOfParallelism, where -1 means no limit and 0 makes Parallel.ForEach
            // throw.
            var concurrencyLevel = _settingsRepository.AdvancedSettings.FileScanJobsCount;

            _logger.Info($"Staring game instance {gameInstance?.Name} mod files scan. Scanning {files.Length} files using {concurrencyLevel} logical cores.");

            var stopWatch = Stopwatch.StartNew();
            Parallel.ForEach(files, new ParallelOptions { MaxDegreeOfParallelism = concurrencyLevel }, file =>
            {
                if (!IsFileExtensionSupported(file.Extension, categorySection.Path))
                {
                    return;
                }

                // The relative path is the key for looking up, removing and adding scan results.
                var relativeFilePath = GetRelativeFilePath(file, categorySection.Path);

                var scannedResult = gameInstance.GetScanResult(relativeFilePath);
                var shouldInvalidateAndRescanMod = false;

                if (scannedResult == null)
                {
                    shouldInvalidateAndRescanMod = true;
                }
                else if (ScanIsExpired(gameInstance.Game, scannedResult, file))
                {
                    // The expired result is removed first so that the fresh result added below
                    // takes its place.
                    gameInstance.RemoveScanResult(relativeFilePath);
                    shouldInvalidateAndRescanMod = true;
                }

                if (shouldInvalidateAndRescanMod)
                {
                    scannedResult = ScanFile(file, categorySection);
                    // A null result is not cached, so that file is scanned again on the next pass.
                    if (scannedResult != null)
                    {
                        // RemoveInvalidScanResults later joins this relative path to the section
                        // directory to check that the file still exists.
                        scannedResult.Foldername = relativeFilePath;
                        gameInstance.AddScanResult(scannedResult);
                    }
                }
            });

            _logger.Info($"Completed scanning {files.Length} files from {gameInstance.Name} category section {categorySection.Directory.FullName}. Operation took {stopWatch.Elapsed}.");
        }

        private void RemoveInvalidScanResults(CategorySection categorySection, IGameInstance gameInstance)
        {
            try
            {
                gameInstance.RemoveInvalidScans(p => p.SectionID == categorySection.Id &&
                    (p.Status != ScanResultStatus.Success || !File.Exists(Path.Combine(categorySection.Directory.FullName, p.Foldername)) || p.FoldernameFull == null));
            }
            catch (Exception e)
            {
                // If selective removal throws, all of the instance's scan results are cleared,
                // which makes the loop rescan every file.
                gameInstance.ClearScanResults();
                Logger.Warn(e, "Failed removing stale cached scans");
            }
        }
        
        /// <summary>
        /// Example: directoryPath "C:\Games\Mods" and file "C:\Games\Mods\Sub\a.package" give
        /// "Sub\a.package". When the directory path followed by a separator is not found in the
        /// full name, only the bare file name is returned.
        /// </summary>
        private string GetRelativeFilePath(FileInfo file, string directoryPath)
        {
            var filePathFullPath = file.FullName;

            //get relative path for file by removing directory from start of string
            var directoryIndex = filePathFullPath.IndexOf($"{directoryPath}{Path.DirectorySeparatorChar}");

            if (directoryIndex != -1)
            {
                return filePathFullPath.Remove(directoryIndex, $"{directoryPath}{Path.DirectorySeparatorChar}".Length);
            }

            return file.Name;
        }


        /// <summary>
        /// The section is recognised by the end of its path: "…Mods" accepts the mod extension
        /// list, "…Tray" accepts only an exact ".trayitem", and any other section accepts nothing.
        /// </summary>
        private bool IsFileExtensionSupported(string extension, string path)
        {
            if (path.EndsWith("Mods"))
            {
                return Constants.SupportedModFileExtensions.Contains(extension);
            }

            if (path.EndsWith("Tray"))
            {
                return ".trayitem" == extension;
            }

            return false;
        }
    }
}
