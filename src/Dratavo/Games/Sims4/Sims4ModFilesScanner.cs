/*
 * Finds mod files under one category section of a Sims 4 game instance and keeps the instance's
 * cached scan results current. ScanForModFiles first validates its inputs, then prunes stale
 * cached results for the section. It then lists every file recursively and processes them in
 * parallel. Each file with an accepted extension is looked up by its path relative to the section.
 * It is scanned only when no cached result exists or the cached one has expired, and the new
 * result is stored under that relative path.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Mods.Files;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Addons.PackageFormats;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Games.Sims4
{ 
	public class Sims4ModFilesScanner : Dratavo.Radium.Addons.PackageFormats.BaseScanner, IGameModFilesScanner, IGameSpecific
	{
		private readonly ILogger _logger;

		private readonly IFileSystemService _fileSystemService;

		private readonly ISettingsRepository _settingsRepository;

		public GameId GameId => Sims4.Sims4GameId;

		public Sims4ModFilesScanner(ILogger logger, IFileSystemService fileService, ISettingsRepository settingsRepository)
		{
			_logger = logger;
			_fileSystemService = fileService;
			_settingsRepository = settingsRepository;
		}

		public override GameSectionPackageMapPackageType PackageType => GameSectionPackageMapPackageType.Modification;

		public override bool EnforcePackageType => false;

		public bool SupportsCategoryClass(CategorySection categorySection)
		{
			if (categorySection == null)
			{
				return false;
			}
			// A section belongs to this scanner when its integer GameId equals the Sims 4 id.
			return categorySection.GameId == (int)GameId;
		}

		public void ScanForModFiles(IDomainGameInstance domainGameInstance, CategorySection categorySection)
		{
			// Any instance that is not an IGameInstance, not only null, ends in
			// ArgumentNullException.
			IGameInstance gameInstance = domainGameInstance as IGameInstance;
			if (gameInstance == null)
			{
				throw new ArgumentNullException("gameInstance");
			}
			if (categorySection == null || categorySection.Directory == null)
			{
				_logger.Warn("One of " + domainGameInstance?.Name + " directory does not exist. Unable to detect mods in that folder");
				return;
			}
			if (!_fileSystemService.FolderExists(categorySection.Directory.FullName))
			{
				_logger.Warn("Game instance " + domainGameInstance?.Name + " folder " + categorySection.Directory.FullName + " does not exist. Unable to detect mods in that folder");
				return;
			}
			RemoveInvalidScanResults(categorySection, gameInstance);
			FileInfo[] files = _fileSystemService.GetFiles(categorySection.Directory, "*.*", SearchOption.AllDirectories);
			// This bounds the parallel loop. A setting of 0 makes the ParallelOptions setter throw
			// ArgumentOutOfRangeException.
			ushort fileScanJobsCount = _settingsRepository.AdvancedSettings.FileScanJobsCount;
			_logger.Info($"Staring game instance {domainGameInstance?.Name} mod files scan. Scanning {files.Length} files using {fileScanJobsCount} logical cores.");
			Stopwatch stopwatch = Stopwatch.StartNew();
			Parallel.ForEach(files, new ParallelOptions
			{
				MaxDegreeOfParallelism = fileScanJobsCount
			}, delegate(FileInfo file)
			{
				if (IsFileExtensionSupported(file.Extension, categorySection.Path))
				{
					string relativeFilePath = GetRelativeFilePath(file, categorySection.Path);
					ScanResult scanResult = gameInstance.GetScanResult(relativeFilePath);
					bool shouldRescan = false;
					if (scanResult == null)
					{
						shouldRescan = true;
					}
					else if (ScanIsExpired(domainGameInstance.Game, scanResult, file))
					{
						gameInstance.RemoveScanResult(file.Name);
						shouldRescan = true;
					}
					if (shouldRescan)
					{
						scanResult = ScanFile(file, categorySection);
						if (scanResult != null)
						{
							// Foldername stores the relative path, which is what GetScanResult and
							// the stale check in RemoveInvalidScanResults combine with the section
							// directory.
							scanResult.Foldername = relativeFilePath;
							gameInstance.AddScanResult(scanResult);
						}
					}
				}
			});
			_logger.Info($"Completed scanning {files.Length} files from {domainGameInstance.Name} category section {categorySection.Directory.FullName}. Operation took {stopwatch.Elapsed}.");
		}

		private void RemoveInvalidScanResults(CategorySection categorySection, IGameInstance gameInstance)
		{
			try
			{
				// Drops this section's cached results that did not succeed, whose file is gone
				// from the section folder, or that lack a full name. If this throws, the entire
				// cache for the instance, all sections included, is cleared instead.
				gameInstance.RemoveInvalidScans((ScanResult p) => p.SectionID == categorySection.Id && (p.Status != ScanResultStatus.Success || !File.Exists(Path.Combine(categorySection.Directory.FullName, p.Foldername)) || p.FoldernameFull == null));
			}
			catch (Exception exc)
			{
				gameInstance.ClearScanResults();
				Logger.Warn(exc, "Failed removing stale cached scans");
			}
		}

		/// <summary>
		/// Removes the first occurrence of the directory plus a separator. For example,
		/// "C:\S\Mods\a\b.package" under "C:\S\Mods" gives "a\b.package". When the prefix is
		/// absent, the bare file name is returned.
		/// </summary>
		private string GetRelativeFilePath(FileInfo file, string directoryPath)
		{
			string fullName = file.FullName;
			string directoryPrefix = directoryPath + Path.DirectorySeparatorChar;
			int directoryIndex = fullName.IndexOf(directoryPrefix);
			if (directoryIndex != -1)
			{
				return fullName.Remove(directoryIndex, directoryPrefix.Length);
			}
			return file.Name;
		}

		/// <summary>
		/// The accepted extensions follow from the section path's ending. A path ending in "Mods"
		/// accepts .package and .ts4script, a path ending in "Tray" accepts only .trayitem, and any
		/// other path accepts nothing. All matching is case-sensitive.
		/// </summary>
		private bool IsFileExtensionSupported(string extension, string path)
		{
			if (path.EndsWith("Mods"))
			{
				return Sims4Constants.SupportedModFileExtensions.Contains(extension);
			}
			if (path.EndsWith("Tray"))
			{
				return ".trayitem" == extension;
			}
			return false;
		}
	}
}
