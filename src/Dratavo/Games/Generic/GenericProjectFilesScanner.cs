/*
 * Finds mod files in a game's category section folders and keeps their scan results cached on the
 * game instance. ScanForModFiles checks the instance and folder and prunes stale cached results.
 * It then lists every file under the folder recursively and handles them in parallel, using a
 * worker count taken from advanced settings. For each file with a supported extension, it keys the
 * cache by a section-relative path, reuses an unexpired result, and adds any new result that
 * ScanFile returns. GameId and SupportsCategoryClass bind the scanner to the one game set in the
 * options.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Settings;
using Dratavo.Extensions;
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Addons.PackageFormats;

namespace Dratavo.Games.Generic {
    internal sealed class GenericProjectFilesScanner : BaseScanner, IGameModFilesScanner, IGameSpecific {
        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;
        private readonly ISettingsRepository _settingsRepository;
        /// <summary>
        /// Holds the game id, the section and category ids to scan, and the path suffixes that make
        /// a section scannable.
        /// </summary>
        private readonly GenericGameOptions _options;

        public GameId GameId { get => _options.GameId; }

        public GenericProjectFilesScanner(ILogger logger, IFileSystemService fileService, ISettingsRepository settingsRepository, GenericGameOptions options) {
            _logger = logger;
            _fileSystemService = fileService;
            _settingsRepository = settingsRepository;
            _options = options ?? throw new ArgumentNullException("options");
        }

        public override GameSectionPackageMapPackageType PackageType => GameSectionPackageMapPackageType.OtherFile;
        public override bool EnforcePackageType => false;

        /// <summary>
        /// A section must belong to the configured game; it then matches by its own id first,
        /// otherwise by its category id.
        /// </summary>
        public bool SupportsCategoryClass(CategorySection categorySection) {
            if(categorySection == null) return false;
            if(categorySection.GameId != (int)_options.GameId) return false;
            if(_options.ScannedSectionIds.Contains(categorySection.Id)) return true;
            return _options.ScannedCategoryClassIds.Contains(categorySection.GameCategoryId);
        }

        public void ScanForModFiles(IDomainGameInstance domainGameInstance, CategorySection categorySection) {
            // A null instance, or one that is not an IGameInstance, raises this exception.
            if(!(domainGameInstance is IGameInstance gameInstance)) throw new ArgumentNullException("gameInstance");

            // A missing section or directory only logs a warning, and the cached results are left
            // as they are.
            if(categorySection == null || categorySection.Directory == null) {
                _logger.Warn("One of " + gameInstance?.Name + " directory does not exist. Unable to detect mods in that folder");
                return;
            }
            if(!_fileSystemService.FolderExists(categorySection.Directory.FullName)) {
                _logger.Warn("Game instance " + gameInstance?.Name + " folder " + categorySection.Directory.FullName + " does not exist. Unable to detect mods in that folder");
                return;
            }

            // Pruning runs before the listing, so results for deleted or failed files are gone
            // before any lookup.
            RemoveInvalidScanResults(categorySection, gameInstance);

            var files = _fileSystemService.GetFiles(categorySection.Directory, "*.*", System.IO.SearchOption.AllDirectories);
            var jobsCount = _settingsRepository.AdvancedSettings.FileScanJobsCount;

            _logger.Info($"Staring game instance {gameInstance?.Name} mod files scan. Scanning {files.Length} files using {jobsCount} logical cores.");
            // Computed once for the whole section: when it is false, every file is still listed,
            // but each iteration returns at once.
            var sectionIsScannable = IsScannablePath(categorySection.Path);
            var stopwatch = Stopwatch.StartNew();
            // Iterations run concurrently, so GetScanResult, RemoveScanResult and AddScanResult
            // are called on one instance from several threads.
            Parallel.ForEach(files, new ParallelOptions { MaxDegreeOfParallelism = jobsCount }, file => {
                if(!sectionIsScannable) return;
                if(!IsFileExtensionSupported(file.Extension)) return;

                var filePath = GetRelativeFilePath(file, categorySection.Path);
                var scanResult = gameInstance.GetScanResult(filePath);
                var needToScan = false;
                if(scanResult == null) {
                    needToScan = true;
                } else if(ScanIsExpired(gameInstance.Game, scanResult, file)) {
                    gameInstance.RemoveScanResult(filePath);
                    needToScan = true;
                }

                if(needToScan) {
                    scanResult = ScanFile(file, categorySection);
                    if(scanResult != null) {
                        // RemoveInvalidScanResults later joins this relative path to the section
                        // directory to check that the file still exists.
                        scanResult.Foldername = filePath;
                        gameInstance.AddScanResult(scanResult);
                    }
                }
            });
            _logger.Info($"Completed scanning {files.Length} files from {gameInstance.Name} category section {categorySection.Directory.FullName}. Operation took {stopwatch.Elapsed}.");
        }

        private void RemoveInvalidScanResults(CategorySection categorySection, IGameInstance gameInstance) {
            try {
                // A cached result in this section is kept only if its status is
                // Success, its file still exists under
                // the section folder and FoldernameFull is set; every other result in the section
                // is dropped.
                gameInstance.RemoveInvalidScans(p =>
                    p.SectionID == categorySection.Id &&
                    (p.Status != ScanResultStatus.Success ||
                        !File.Exists(Path.Combine(categorySection.Directory.FullName, p.Foldername)) ||
                        p.FoldernameFull == null));
            } catch(Exception ex) {
                // Any failure while pruning clears every cached result on the instance, not only
                // this section's, so all files get rescanned.
                gameInstance.ClearScanResults();
                _logger.Warn(ex, "Failed removing stale cached scans");
            }
        }

        /// <summary>
        /// The section path plus a separator is matched case-insensitively and its first occurrence
        /// is cut out. For example, "C:\G\Paks" and "C:\G\Paks\mods\a.pak" give "mods\a.pak". With
        /// no match, only the file name is returned, so same-named files in different folders share
        /// one key.
        /// </summary>
        private string GetRelativeFilePath(FileInfo file, string directoryPath) {
            var filePath = file.FullName;
            var sectionPathPart = directoryPath.ToBackSlashSeparators() + Path.DirectorySeparatorChar;
            var fullSectionPathPartIndex = filePath.ToLower().IndexOf(sectionPathPart.ToLower());
            if(fullSectionPathPartIndex != -1) return filePath.Remove(fullSectionPathPartIndex, sectionPathPart.Length);
            return file.Name;
        }

        internal bool IsScannablePath(string path) {
            // A null or empty path is never scannable; a suffix such as "\Paks" would also match
            // "...\content\paks".
            if(string.IsNullOrEmpty(path)) return false;
            var normalized = path.ToBackSlashSeparators();
            return _options.ScanPathSuffixes.Any(suffix => normalized.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
        }

        internal bool IsFileExtensionSupported(string extension) {
            // The match uses default string equality on the array, so it is case-sensitive: ".PAK"
            // is rejected.
            return kSupportedModFileExtensions.Contains(extension);
        }

        private static readonly string[] kSupportedModFileExtensions = new[] { ".pak" };
    }
}
