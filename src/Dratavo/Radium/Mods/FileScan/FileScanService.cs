/*
 * Finds mod files in a game instance's category sections, either through a game-specific scanner
 * or through the package format that matches each section's package type. ScanMods walks the
 * sections, giving each one to the game's scanner when it supports that section and otherwise
 * running default detection with the game's empty-file fingerprinting setting. ScanSingleFile
 * checks one file against one section's format. Sections with no usable path or existing directory
 * are skipped rather than failing the scan.
 */
using Dratavo.Common.IO;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.Instance;
using System;
using System.Linq;

namespace Dratavo.Radium.Mods.FileScan
{
  /// <summary>
  /// Service responsible for scanning a game instance for mod files.
  /// </summary>
  public class FileScanService : IFileScanService
  {
    public const Int32 SEED = 1;

    #region Private Members

    private readonly ILogger _logger;
    private readonly IGameModFilesScannerFactory _gameModFilesScannerFactory;
    private readonly IPackageFormatManager _packageFormatManager;
    private readonly IGameSpecificationsService _gameSpecificationsService;

    #endregion

    public FileScanService(ILogger logger, IGameModFilesScannerFactory gameModFilesScannerFactory, IPackageFormatManager packageFormatManager, IGameSpecificationsService gameSpecificationsService)
    {
      this._logger = logger;
      this._gameModFilesScannerFactory = gameModFilesScannerFactory;
      this._packageFormatManager = packageFormatManager;
      this._gameSpecificationsService = gameSpecificationsService;
    }

    /// <summary>
    /// Scans a single file and adds it if it is an addon
    /// </summary>
    /// <param name="pSection"></param>
    /// <param name="pFile"></param>
    public void ScanSingleFile(IGameInstance gameInstance, CategorySection pSection, String pFile)
    {
      if (gameInstance == null)
      {
        throw new ArgumentNullException(nameof(gameInstance));
      }

      // A section with no path for the current platform cannot be scanned, so the file is ignored.
      if (pSection.GetPlatformSafePath() == null)
      {
        return;
      }

      // A section with no directory yet is pointed at the instance's install path. The check below
      // returns if that still leaves no directory.
      if (pSection.Directory == null)
      {
        pSection.SetDirectory(gameInstance.InstallPath);
      }

      if (pSection.Directory == null)
      {
        return;
      }

      if (!pSection.Directory.Exists)
      {
        return;
      }

      // The first format whose PackageType matches the section is used; with no match, the file is
      // ignored without logging.
      var formatToScan = this._packageFormatManager.PackageFormats.FirstOrDefault(p => p.PackageType == pSection.PackageType);

      if (formatToScan != null)
      {
        var fileInfo = PathEx.CreateFileInfo(pFile);
        formatToScan.ScanFile(fileInfo, pSection);
      }
    }

    /// <summary>
    /// Performs a scan of all files and directories for sections in this installation
    /// </summary>
    public void ScanMods(IGameInstance gameInstance)
    {
      if (gameInstance == null)
      {
        throw new ArgumentNullException(nameof(gameInstance));
      }

      // An instance with no section list is a no-op rather than an error.
      if (gameInstance.Sections == null)
      {
        return;
      }

      var gameSpecifications = this._gameSpecificationsService.GetGameSpecifications((GameId)gameInstance.GameTypeID);
      // Both lookups happen once per call, keyed on the game type id. A null scanner sends every
      // section through the default scan.
      var modFilesScanner = this._gameModFilesScannerFactory.Create((GameId)gameInstance.GameTypeID);

      foreach (var section in gameInstance.Sections)
      {
        if (modFilesScanner != null && modFilesScanner.SupportsCategoryClass(section))
        {
          modFilesScanner.ScanForModFiles(gameInstance, section);
          // This stops a section that the game's scanner handled from also running the default
          // scan.
          continue;
        }

        this.RunDefaultModFilesScan(gameInstance, section, gameSpecifications.ShouldFingerprintEmptyFiles);
      }
    }

    #region Private Methods

    /// <summary>
    /// Performs a scan of all files and directories for an individual section.
    /// </summary>
    private void RunDefaultModFilesScan(IGameInstance gameInstance, CategorySection categorySection, Boolean hashEmptyFiles = true)
    {
      if (categorySection.GetPlatformSafePath() == null)
      {
        return;
      }

      if (categorySection.Directory == null)
      {
        this._logger.Warn($"Section {categorySection.Name} directory is unavailable. Skipping mods scan for this section.");
        return;
      }

      // Refresh makes Exists report the directory's current state on disk rather than a value
      // cached earlier.
      categorySection.Directory.Refresh();
      if (!categorySection.Directory.Exists)
      {
        this._logger.Warn($"Section {categorySection.Name} directory doesn't exist. Skipping mods scan for this section.");
        return;
      }

      var formatToScan = this._packageFormatManager.PackageFormats.FirstOrDefault(p => p.PackageType == categorySection.PackageType);

      if (formatToScan != null)
      {
        // hashEmptyFiles carries the game's ShouldFingerprintEmptyFiles setting; it defaults to
        // true only when a caller omits it.
        formatToScan.DetectAddons(gameInstance, categorySection, hashEmptyFiles);
      }
    }

    #endregion
  }
}
