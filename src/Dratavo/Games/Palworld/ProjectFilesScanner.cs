/*
 * Finds Palworld mod files in one category section and keeps the game instance's cache of scan
 * results in step with the disk. ScanForModFiles checks the folder and prunes stale cached
 * results. It then walks every file below the folder in parallel, skipping unsupported extensions
 * and reusing a cached result unless it has expired. New results are keyed by the file's path
 * relative to the section, the same path the pruning step joins back onto the section directory.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Dratavo.Radium.Games.Instance;
using System.Diagnostics;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Dratavo.Extensions;
using Dratavo.Domain.Settings;

namespace Dratavo.Games.Palworld
{
    internal class ProjectFilesScanner : BaseScanner, IGameModFilesScanner, IGameSpecific
    {
        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;
        private readonly ISettingsRepository _settingsRepository;

        public GameId GameId => GameId.Palworld;
        public override GameSectionPackageMapPackageType PackageType => GameSectionPackageMapPackageType.CmftMods;
        public override bool EnforcePackageType => false;

        public ProjectFilesScanner(ILogger logger, IFileSystemService fileService, ISettingsRepository settingsRepository)
        {
            _logger = logger;
            _fileSystemService = fileService;
            _settingsRepository = settingsRepository;
        }

        /// <summary>
        /// Accepts a section only when it is non-null, belongs to Palworld and has Id 564; any
        /// other case returns false.
        /// </summary>
        public bool SupportsCategoryClass(CategorySection categorySection)
        {
            if (categorySection == null)
            {
                return false;
            }

            if (categorySection.GameId != (int)GameId.Palworld)
            {
                return false;
            }

            if (categorySection.Id != 564)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The domain instance must also be an IGameInstance; null or another type throws. A
        /// missing section, directory or folder only logs a warning and leaves the cache untouched.
        /// </summary>
        public void ScanForModFiles(IDomainGameInstance domainGameInstance, CategorySection categorySection)
        {
            IGameInstance gameInstance = domainGameInstance as IGameInstance;

            if (gameInstance == null)
            {
                throw new ArgumentNullException(nameof(gameInstance));
            }

            if (categorySection == null || categorySection.Directory == null)
            {
                _logger.Warn(
                    "One of " + gameInstance?.Name +
                    " directory does not exist. Unable to detect mods in that folder"
                );
                return;
            }

            if (!_fileSystemService.FolderExists(categorySection.Directory.FullName))
            {
                _logger.Warn(
                    "Game instance " + gameInstance?.Name + " folder " +
                    categorySection.Directory.FullName + " does not exist. Unable to detect mods in that folder"
                );
                return;
            }

            // Pruning runs first, so a failed or vanished file has no cached result and is scanned
            // afresh if it is on disk.
            RemoveInvalidScanResults(categorySection, gameInstance);

            var files = _fileSystemService.GetFiles(
                categorySection.Directory, "*.*", SearchOption.AllDirectories
            );

            // This count caps the parallel workers below, which read, remove and add scan results
            // on the same game instance concurrently.
            var jobsCount = _settingsRepository.AdvancedSettings.FileScanJobsCount;

            _logger.Info(
                $"Staring game instance {gameInstance?.Name} mod files scan. " +
                $"Scanning {files.Length} files using {jobsCount} logical cores."
            );

            var sw = Stopwatch.StartNew();

            var parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = jobsCount,
            };

            Parallel.ForEach(files, parallelOptions, file =>
            {
                if (!IsFileExtensionSupported(file.Extension, categorySection.Path))
                {
                    return;
                }

                // The relative path is the cache key for lookup and removal and becomes the stored
                // result's Foldername.
                var relativeFilePath = GetRelativeFilePath(file, categorySection.Path);
                var scanResult = gameInstance.GetScanResult(relativeFilePath);
                var shouldScanFile = false;

                if (scanResult == null)
                {
                    shouldScanFile = true;
                }
                else if (ScanIsExpired(gameInstance.Game, scanResult, file))
                {
                    // The expired result is removed before rescanning so the new one replaces it.
                    gameInstance.RemoveScanResult(relativeFilePath);
                    shouldScanFile = true;
                }

                if (shouldScanFile)
                {
                    scanResult = ScanFile(file, categorySection);

                    // A null result stores nothing, so the file is scanned again on the next run.
                    if (scanResult != null)
                    {
                        scanResult.Foldername = relativeFilePath;
                        gameInstance.AddScanResult(scanResult);
                    }
                }
            });

            _logger.Info(
                $"Completed scanning {files.Length} files from {gameInstance.Name} category section {categorySection.Directory.FullName}. " +
                $"Operation took {sw.Elapsed}."
            );
        }

        private void RemoveInvalidScanResults(CategorySection categorySection, IGameInstance gameInstance)
        {
            try
            {
                // Drops results of this section that are not Success, whose file no longer exists,
                // or whose full folder name is null.
                gameInstance.RemoveInvalidScans(p => p.SectionID == categorySection.Id && (
                    !(p.Status == Radium.Addons.Enumerations.ScanResultStatus.Success &&
                         System.IO.File.Exists(Path.Combine(categorySection.Directory.FullName, p.Foldername))) ||
                    p.FoldernameFull == null
                ));
            }
            catch (Exception e)
            {
                // Any failure clears every cached result across all sections, so the next scans
                // rebuild the whole cache.
                gameInstance.ClearScanResults();
                Logger.Warn(e, "Failed removing stale cached scans");
            }
        }

        /// <summary>
        /// Removes the first case-insensitive match of the directory path plus a separator from the
        /// full path. Directory C:\Games\Pal\Paks\~mods and file C:\Games\Pal\Paks\~mods\sub\a.pak
        /// give sub\a.pak. With no match, only the file name is returned.
        /// </summary>
        private string GetRelativeFilePath(FileInfo file, string directoryPath)
        {
            var fullFilePath = file.FullName;
            var relativeDirectoryPath = $"{directoryPath.ToBackSlashSeparators()}{Path.DirectorySeparatorChar}";
            var relativeDirectoryPathIndex = fullFilePath.ToLower().IndexOf(relativeDirectoryPath.ToLower());

            if (relativeDirectoryPathIndex != -1)
            {
                return fullFilePath.Remove(relativeDirectoryPathIndex, relativeDirectoryPath.Length);
            }

            return file.Name;
        }

        /// <summary>
        /// Only a section path ending in /Paks/~mods, matched with forward slashes and
        /// case-sensitively, admits files. Even then the extension must exactly equal an entry of
        /// SupportedModFileExtensions, so .pak passes and .PAK does not.
        /// </summary>
        private bool IsFileExtensionSupported(string extension, string path)
        {
            if (path.EndsWith("/Paks/~mods"))
            {
                return Constants.SupportedModFileExtensions.Contains(extension);
            }

            return false;
        }
    }
}
