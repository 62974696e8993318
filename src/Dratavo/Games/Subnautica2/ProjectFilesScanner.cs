/*
 * Scans the .pak files of Subnautica 2 Mods and BlueprintMods sections and caches a scan result
 * per file on the game instance. Each scan first purges cached results that are failed or whose
 * file is gone. It then walks the section directory recursively in parallel, rescanning only files
 * with no cached result or an expired one. Cache entries are keyed by the file path relative to
 * the section.
 */
#pragma warning disable CA1062 // Validate arguments of public methods

namespace Dratavo.Games.Subnautica2;

using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Settings;
using Dratavo.Extensions;
using Dratavo.Games.Subnautica2.Specifications;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Addons.PackageFormats;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

internal class ProjectFilesScanner : BaseScanner, IGameModFilesScanner
{
    private readonly ILogger _logger;
    private readonly IFileSystemService _fileSystemService;
    private readonly ISettingsRepository _settingsRepository;

    public GameId GameId => GameId.Subnautica2;

    public ProjectFilesScanner(ILogger logger, IFileSystemService fileService, ISettingsRepository settingsRepository)
    {
        _logger = logger;
        _fileSystemService = fileService;
        _settingsRepository = settingsRepository;
    }

    public override GameSectionPackageMapPackageType PackageType
    {
        get
        {
            return GameSectionPackageMapPackageType.SingleFile;
        }
    }

    public override bool EnforcePackageType => false;

    /// <summary>
    /// Null sections, sections of other games, and UE4SSMods sections are all rejected; only Mods
    /// and BlueprintMods are scanned.
    /// </summary>
    public bool SupportsCategoryClass(CategorySection? categorySection)
    {
        if (categorySection == null)
        {
            return false;
        }

        if (categorySection.GameId != (int)GameId.Subnautica2)
        {
            return false;
        }

        var categoryId = categorySection.GameCategoryId;
        if (categoryId != (int)CategoryClasses.Mods &&
            categoryId != (int)CategoryClasses.BlueprintMods)
        {
            return false;
        }

        return true;
    }

    public void ScanForModFiles(IDomainGameInstance domainGameInstance, CategorySection categorySection)
    {
        // An instance that is not an IGameInstance throws, while a missing section or directory
        // below only logs a warning and returns.
        var gameInstance = domainGameInstance as IGameInstance;
        if (gameInstance == null)
        {
            throw new ArgumentNullException(nameof(gameInstance));
        }

        if (categorySection == null || categorySection.Directory == null)
        {
            _logger.Warn("One of " + gameInstance?.Name + " directory does not exist. Unable to detect mods in that folder");
            return;
        }

        if (!_fileSystemService.FolderExists(categorySection.Directory.FullName))
        {
            _logger.Warn("Game instance " + gameInstance?.Name + " folder " + categorySection.Directory.FullName + " does not exist. Unable to detect mods in that folder");
            return;
        }

        // The purge runs before enumeration so that results for deleted or failed files are not
        // kept alongside the new scan.
        RemoveInvalidScanResults(categorySection, gameInstance);

        // Every file is listed, whatever its extension; the extension and folder filter is applied
        // per file inside the loop.
        FileInfo[] files = _fileSystemService.GetFiles(categorySection.Directory, "*.*", SearchOption.AllDirectories);
        var numberOfJobs = _settingsRepository.AdvancedSettings.FileScanJobsCount;
        _logger.Info($"Staring game instance {gameInstance?.Name} mod files scan. Scanning {files.Length} files using {numberOfJobs} logical cores.");
        var stopwatch = Stopwatch.StartNew();

        // The body runs concurrently, so GetScanResult, RemoveScanResult and AddScanResult on the
        // game instance are called from several threads at once.
        Parallel.ForEach(files, new ParallelOptions { MaxDegreeOfParallelism = numberOfJobs }, (file) =>
        {
            if (!IsFileExtensionSupported(file.Extension, categorySection.Path))
            {
                return;
            }
            var relativeFilePath = GetRelativeFilePath(file, categorySection.Path);
            var scanResult = gameInstance.GetScanResult(relativeFilePath);
            var shouldScan = false;

            // A file is scanned when it has no cached result, or when its cached result has
            // expired; the expired entry is removed before the rescan.
            if (scanResult == null)
            {
                shouldScan = true;
            }
            else if (ScanIsExpired(gameInstance.Game, scanResult, file))
            {
                gameInstance.RemoveScanResult(relativeFilePath);
                shouldScan = true;
            }

            if (shouldScan)
            {
                // ScanFile may return null, in which case nothing is cached and the file is tried
                // again on the next scan.
                scanResult = ScanFile(file, categorySection);
                if (scanResult != null)
                {
                    // Foldername stores the section-relative path, which RemoveInvalidScanResults
                    // later joins back onto the section directory to check that the file exists.
                    scanResult.Foldername = relativeFilePath;
                    gameInstance.AddScanResult(scanResult);
                }
            }
        });

        _logger.Info($"Completed scanning {files.Length} files from {gameInstance.Name} category section {categorySection.Directory.FullName}. Operation took {stopwatch.Elapsed}.");
    }

    /// <summary>
    /// Removes this section's results whose status is not Success, whose file no longer exists, or
    /// whose FoldernameFull is null. If the purge throws, every cached result is cleared, which
    /// forces a full rescan.
    /// </summary>
    private void RemoveInvalidScanResults(CategorySection categorySection, IGameInstance gameInstance)
    {
        try
        {
            gameInstance.RemoveInvalidScans(p =>
                p.SectionID == categorySection.Id &&
                (!(
                    p.Status == Dratavo.Radium.Addons.Enumerations.ScanResultStatus.Success &&
                    File.Exists(Path.Combine(categorySection.Directory.FullName, p.Foldername))
                ) || p.FoldernameFull == null
            ));
        }
        catch (Exception ex)
        {
            gameInstance.ClearScanResults();
            _logger.Warn(ex, "Failed removing stale cached scans");
        }
    }

    /// <summary>
    /// Case-insensitive search for the directory path plus a separator, with its first occurrence
    /// removed. For example, "C:\G\Paks\~mods\a\b.pak" with directory "C:\G\Paks\~mods" gives
    /// "a\b.pak". If the directory is not found, only the bare file name is returned.
    /// </summary>
    private string GetRelativeFilePath(FileInfo file, string directoryPath)
    {
        var fullPath = file.FullName;
        var directoryPathNormalized = directoryPath.ToBackSlashSeparators();
        var basePath = directoryPathNormalized + Path.DirectorySeparatorChar;
        var basePathIndex = fullPath.ToLower().IndexOf(basePath.ToLower());
        if (basePathIndex != -1)
        {
            return fullPath.Remove(basePathIndex, basePath.Length);
        }

        return file.Name;
    }

    /// <summary>
    /// Only sections whose path ends in Paks\~mods or Paks\LogicMods are accepted. The extension
    /// must then exactly match an entry in kSupportedScanExtensions, and that comparison is
    /// case-sensitive, so ".PAK" is rejected.
    /// </summary>
    private bool IsFileExtensionSupported(string extension, string path)
    {
        var pakModsPath = Path.Combine("Paks", "~mods");
        var pakLogicModsPath = Path.Combine("Paks", "LogicMods");
        if (path.EndsWith(pakModsPath, StringComparison.OrdinalIgnoreCase)
            || path.EndsWith(pakLogicModsPath, StringComparison.OrdinalIgnoreCase))
        {
            return Constants.kSupportedScanExtensions.Contains(extension);
        }
        return false;
    }
}
