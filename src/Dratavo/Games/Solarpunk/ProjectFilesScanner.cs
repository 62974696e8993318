/*
 * Scans the mods section of a Solarpunk instance for .pak files and keeps the instance's cache of
 * scan results in step with the disk. ScanForModFiles first drops cached results that failed,
 * point at missing files or lack a full folder name. It then lists every file below the section
 * directory and checks them in parallel. Unsupported files are skipped, and a file with no cached
 * result or an expired one is rescanned through ScanFile and cached under its path relative to the
 * section. The instance's scan result collection is read and changed by all the parallel workers.
 */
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
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Extensions;
using Dratavo.Games.Solarpunk.Specifications;

namespace Dratavo.Games.Solarpunk
{
    internal class ProjectFilesScanner : BaseScanner, IGameModFilesScanner, IGameSpecific
    {
        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;
        private readonly ISettingsRepository _settingsRepository;

        public GameId GameId => GameId.Solarpunk;

        public ProjectFilesScanner
        (
            ILogger logger,
            IFileSystemService fileService,
            ISettingsRepository settingsRepository)
        {
            _logger = logger;
            _fileSystemService = fileService;
            _settingsRepository = settingsRepository;
        }

        public override GameSectionPackageMapPackageType PackageType => GameSectionPackageMapPackageType.AddonDirectory;

        public override bool EnforcePackageType => false;
    

        /// <summary>
        /// Accepts only a non-null section that belongs to Solarpunk and has the Mods category id;
        /// every other section gets false.
        /// </summary>
        public bool SupportsCategoryClass(CategorySection categorySection)
        {
            if (categorySection == null)
            {
                return false;
            }
            
            if (categorySection.GameId != (int) GameId.Solarpunk)
            {
                return false;
            }
            
            if (categorySection.GameCategoryId != (int) CategoryClasses.Mods)
            {
                return false;
            }
            
            return true;
        }

        public void ScanForModFiles(IDomainGameInstance domainGameInstance, CategorySection categorySection)
        {
            // An argument that is not a Radium game instance, including null, raises
            // ArgumentNullException.
            if (!(domainGameInstance is Radium.IGameInstance gameInstance))
            {
                throw new System.ArgumentNullException(nameof(gameInstance));
            }
            // A missing section or section directory ends the scan with a warning instead of an
            // exception.
            if (categorySection == null|| categorySection.Directory == null)
            {
                _logger.Warn($"One of {gameInstance?.Name} directory does not exist. Unable to detect mods in that folder");
                
                return;
            }
            if (!_fileSystemService.FolderExists(categorySection.Directory.FullName))
            {
                _logger.Warn($"Game instance {gameInstance?.Name} folder {categorySection.Directory.FullName} does not exist. Unable to detect mods in that folder");
                return;
            }
            
            // Stale entries are removed before the file walk, so the cache lookups below see only
            // successful results whose files still exist.
            RemoveInvalidScanResults(categorySection, gameInstance);

            var files = _fileSystemService.GetFiles(categorySection.Directory, "*.*", System.IO.SearchOption.AllDirectories);
            // This value becomes MaxDegreeOfParallelism, so -1 lets Parallel.ForEach choose the
            // number of workers and 0 makes it throw.
            var processorCount = _settingsRepository.AdvancedSettings.FileScanJobsCount;
            
            _logger.Info($"Staring game instance {gameInstance?.Name} mod files scan." + 
                         $" Scanning {files.Length} files using {processorCount} logical cores.");
            
            var sw = Stopwatch.StartNew();
            Parallel.ForEach(files, 
                new ParallelOptions { MaxDegreeOfParallelism = processorCount},
                (file) =>
            {
                // The check uses the section path rather than the file's own folder, so in a ~mods
                // section a .pak at any depth is scanned.
                if (!IsFileExtensionSupported(file.Extension, categorySection.Path))
                {
                    return;
                }
                var relativePath = GetRelativeFilePath(file, categorySection.Path);

                var scanResult = gameInstance.GetScanResult(relativePath);
                bool isScanExpired = false;
               
                // A missing entry and an expired entry both lead to a fresh scan; the expired
                // entry is removed first so the new result takes its place.
                if (scanResult is null)
                {
                    isScanExpired = true;
                }
                else if (ScanIsExpired(gameInstance.Game, scanResult, file))
                {
                    gameInstance.RemoveScanResult(relativePath);
                    isScanExpired = true;
                }
    
                if (isScanExpired)
                {
                    scanResult = ScanFile(file, categorySection);
                    // When ScanFile returns null nothing is cached, so the file is scanned again
                    // on the next run.
                    if (scanResult != null)
                    {
                        scanResult.Foldername = relativePath;
                        gameInstance.AddScanResult(scanResult);
                    }
                }
            });
            _logger.Info("" + 
                         $"Completed scanning {files.Length} files from {gameInstance.Name} category section {categorySection.Directory.FullName}." + 
                         $" Operation took {sw.Elapsed}.");
        }

        /// <summary>
        /// Filters this section's cached results for removal. If that filter throws, the instance's
        /// whole cache is cleared and a warning is logged, so the next scan rebuilds every entry.
        /// </summary>
        private void RemoveInvalidScanResults(CategorySection categorySection, Radium.IGameInstance gameInstance)
        {
            try
            {
                gameInstance.RemoveInvalidScans(p => 
                    p.SectionID == categorySection.Id && 
                    ((p.Status != ScanResultStatus.Success ||
                      !System.IO.File.Exists(System.IO.Path.Combine(categorySection.Directory.FullName, p.Foldername))) ||
                     p.FoldernameFull == null));
            }
            catch (System.Exception ex)
            {
                gameInstance.ClearScanResults();
                Logger.Warn(ex, "Failed removing stale cached scans");
            }
        }

        /// <summary>
        /// Removes the first case-insensitive match of the section path plus a separator from the
        /// file's full path. E.g. C:\Games\Solarpunk\Paks\~mods\sub\a.pak in section
        /// C:\Games\Solarpunk\Paks\~mods gives sub\a.pak. If there is no match, only the file name
        /// is returned.
        /// </summary>
        private string GetRelativeFilePath(FileInfo file, string directoryPath)
        {
            var filePath = file.FullName;

            var directoryName = directoryPath.ToBackSlashSeparators() + Path.DirectorySeparatorChar;
            var index = filePath.ToLower().IndexOf(directoryName.ToLower());

            if (index != -1)
            {
                return filePath.Remove(index, directoryName.Length);
            }

            return file.Name;
        }
        
        /// <summary>
        /// Returns true only when the section path ends in Paks\~mods and the extension is listed
        /// in Constants. The comparison is ordinal and case-sensitive, so .PAK is refused.
        /// </summary>
        private bool IsFileExtensionSupported(string extension, string path)
        {   
            // The section path is normalised to backslashes, so the suffix is written with one.
            if (path.ToBackSlashSeparators().EndsWith(@"Paks\~mods", System.StringComparison.OrdinalIgnoreCase))
            {
                return Constants.SupportedModFileExtensions.Contains(extension);
            }
            
            // solarpunk mods must be in a ~mods directory
            return false;
        }
    }
}
