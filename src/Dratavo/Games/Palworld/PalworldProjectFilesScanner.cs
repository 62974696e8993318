/*
 * Finds Palworld .pak mod files under a category section's folder and keeps the game instance's
 * cached scan results in step with them. ScanForModFiles first prunes cached entries for the
 * section that did not succeed, point at missing files, or lack a full folder name. It then walks
 * every file in the folder tree in parallel, capped by the configured job count. A supported file
 * is rescanned through the base ScanFile when its relative path has no cached result or
 * ScanIsExpired reports the result stale. The new result is stored with Foldername set to that
 * path. SupportsCategoryClass limits the scanner to one Palworld section.
 */
using Dratavo.Common.IO;
using Dratavo.Compression.RAR;
using Dratavo.Compression.Zip;
using Dratavo.Domain.Games;
using Dratavo.Domain.Mods.Files;
using Dratavo.Domain.Mods.Scanners;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Addons.PackageFormats;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Games.Palworld
{
    public class PalworldProjectFilesScanner : BaseScanner, IGameModFilesScanner, IGameSpecific
    {
        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;
        private readonly ISettingsRepository _settingsRepository;

        public GameId GameId => GameId.Palworld;
        public PalworldProjectFilesScanner(ILogger logger, IFileSystemService fileService, ISettingsRepository settingsRepository)
        {
            _logger = logger;
            _fileSystemService = fileService;
            _settingsRepository = settingsRepository;
        }

        public override GameSectionPackageMapPackageType PackageType => GameSectionPackageMapPackageType.SingleFile;

        public override bool EnforcePackageType => false;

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

            // Only the section with this exact ID is accepted; other Palworld sections return
            // false.
            if (categorySection.Id != 564)
            {
                return false;
            }

            return true;
        }

        public void ScanForModFiles(Domain.Games.Instance.IDomainGameInstance domainGameInstance, Domain.Games.CategorySection categorySection)
        {
            // A domain instance that is not an IGameInstance, including null, fails the pattern
            // and raises ArgumentNullException.
            if (domainGameInstance is not IGameInstance gameInstance)
            {
                throw new ArgumentNullException(nameof(gameInstance));
            }

            if (categorySection == null || categorySection.Directory == null)
            {
                _logger.Warn($"One of {gameInstance?.Name} directory does not exist. Unable to detect mods in that folder");
                return;
            }

            if (!_fileSystemService.FolderExists(categorySection.Directory.FullName))
            {
                _logger.Warn($"Game instance {gameInstance?.Name} folder {categorySection.Directory.FullName} does not exist. Unable to detect mods in that folder");
                return;
            }

            // Pruning runs before the walk, so results for deleted files are dropped and files
            // whose entry was removed get rescanned below.
            RemoveInvalidScanResults(categorySection, gameInstance);

            // Lists every file recursively; filtering by extension and folder happens per file
            // inside the loop.
            var allFilesInFolder = _fileSystemService.GetFiles(categorySection.Directory, "*.*", SearchOption.AllDirectories);

            // Becomes MaxDegreeOfParallelism: -1 means no limit, and 0 or values below -1 make
            // ParallelOptions throw.
            var coresCount = _settingsRepository.AdvancedSettings.FileScanJobsCount;

            _logger.Info(string.Format("Staring game instance {0} mod files scan. Scanning {1} files using {2} logical cores.", gameInstance?.Name, allFilesInFolder.Length, coresCount));

            var sw = Stopwatch.StartNew();

            // The body runs on several threads at once, so GetScanResult, RemoveScanResult and
            // AddScanResult on the instance are called from parallel workers.
            Parallel.ForEach(allFilesInFolder, new ParallelOptions() { MaxDegreeOfParallelism = coresCount }, (file) =>
            {
                // The result depends only on the section path, so for a section not ending in
                // "/Paks/~mods" every file is skipped.
                if (!IsFileExtensionSupported(file.Extension, categorySection.Path))
                {
                    return;
                }

                var filePath = this.GetRelativeFilePath(file, categorySection.Path);

                var scanResult = gameInstance.GetScanResult(filePath);
                bool rescanAddon = false;

                if (scanResult == null)
                {
                    rescanAddon = true;
                }
                else if (ScanIsExpired(gameInstance.Game, scanResult, file))
                {
                    gameInstance.RemoveScanResult(file.Name);
                    rescanAddon = true;
                }

                if (rescanAddon)
                {
                    scanResult = ScanFile(file, categorySection);
                    // ScanFile may return null; nothing is cached then, and the next call finds no
                    // result and scans the file again.
                    if (scanResult != null)
                    {
                        // Foldername is set to the relative file path, which the next stale-entry
                        // removal checks for existence as a file.
                        scanResult.Foldername = filePath;
                        gameInstance.AddScanResult(scanResult);
                    }
                }
            });

            _logger.Info(string.Format("Completed scanning {0} files from {1} category section {2}. Operation took {3}.", allFilesInFolder.Length, gameInstance.Name,
                categorySection.Directory.FullName, sw.Elapsed));
        }

        private void RemoveInvalidScanResults(CategorySection categorySection, IGameInstance gameInstance)
        {
            try
            {
                // An entry is dropped if it is in this section and is either not Success, points to a
                // missing file, or has no full folder name.
                gameInstance.RemoveInvalidScans(p => p.SectionID == categorySection.Id && (!(p.Status == ScanResultStatus.Success
                && File.Exists(Path.Combine(categorySection.Directory.FullName, p.Foldername))) ||
                    p.FoldernameFull == null));
            }
            catch(Exception ex)
            {
                // If pruning throws, every cached result for the instance is cleared, not only
                // this section's, so the walk below rescans all supported files in the section.
                gameInstance.ClearScanResults();
                Logger.Warn(ex, "Failed removing stale cached scans");
            }
        }

        /// <summary>
        /// The section path, after ToBackSlashSeparators plus a trailing separator, is located
        /// case-insensitively and cut out. Example: toRemove "C:\Mods\" in file "c:\mods\Sub\A.pak"
        /// is found at index 0, giving "Sub\A.pak". If the prefix is absent, only the bare file
        /// name is returned.
        /// </summary>
        private string GetRelativeFilePath(FileInfo file, string directoryPath)
        {
            var filePath = file.FullName;
            var toRemove = directoryPath.ToBackSlashSeparators() + Path.DirectorySeparatorChar;
            var indexOf = filePath.ToLower().IndexOf(toRemove.ToLower());

            if (indexOf != -1)
            {
                return filePath.Remove(indexOf, toRemove.Length);
            }

            return file.Name;
        }

        /// <summary>
        /// Both the folder suffix and the extension are compared case-sensitively, so ".PAK" is not
        /// accepted.
        /// </summary>
        private bool IsFileExtensionSupported(string extension, string path)
        {
            if (path.EndsWith("/Paks/~mods"))
            {
                return PalworldConstants.SupportedModFileExtensions.Contains(extension);
            }

            return false;
        }

    }
}
