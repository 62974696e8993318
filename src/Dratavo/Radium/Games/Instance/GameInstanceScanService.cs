/*
 * Scans one game instance and reconciles its recorded installed mods with what is found on disk. A
 * smart or full scan request goes to the single-task executor, which looks up the instance by ID
 * and skips it while it is installing unless the options allow that. DoScanAsync first tidies
 * existing installs. It runs the heavy ScanAsync pipeline only for a full scan or when no mods are
 * installed, and then checks for updates. ScanAsync fingerprints files and saves and applies sync
 * state, then marks modified installs, drops rejected and duplicate ones, adds newly found local
 * mods and records each mod's file paths. The instance's cached scan results are cleared partway
 * through, so later steps read a copy taken beforehand.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.ModSync;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Mods;
using Dratavo.Radium.Mods.Fingerprinting;
using Dratavo.Radium.Mods.FileScan;

namespace Dratavo.Radium.Games.Instance
{
	/// <summary>
	/// Holds only injected services and keeps no scan state of its own; everything a scan reads or
	/// changes lives on the IGameInstance.
	/// </summary>
	internal class GameInstanceScanService : IGameInstanceScanService
	{
		private readonly ILogger _logger;

		private readonly IGameInstanceScanSingleTaskExecutor _gameInstanceScanSingleTaskExecutor;

		private readonly IGameInstanceRepository _gameInstanceRepository;

		private readonly IFingerprintService _fingerprintService;

		private readonly IProjectUpdateService _projectUpdateService;

		private readonly IFileScanService _fileScanService;

		private readonly IGameModFileAnalyzerFactory _gameModFileAnalyzerFactory;

		private readonly IInstalledModService _installedModService;

		private readonly IGameSpecificationsService _gameSpecificationsService;

		public GameInstanceScanService(ILogger logger, IGameInstanceScanSingleTaskExecutor gameInstanceScanSingleTaskExecutor, IGameInstanceRepository gameInstanceRepository, IFingerprintService fingerprintService, IProjectUpdateService projectUpdateService, IFileScanService fileScanService, IGameModFileAnalyzerFactory gameModFileAnalyzerFactory, IInstalledModService installedModService, IGameSpecificationsService gameSpecificationsService)
		{
			_logger = logger;
			_gameInstanceScanSingleTaskExecutor = gameInstanceScanSingleTaskExecutor;
			_gameInstanceRepository = gameInstanceRepository;
			_fingerprintService = fingerprintService;
			_projectUpdateService = projectUpdateService;
			_fileScanService = fileScanService;
			_gameModFileAnalyzerFactory = gameModFileAnalyzerFactory;
			_installedModService = installedModService;
			_gameSpecificationsService = gameSpecificationsService;
		}

		public Task ScanAllByTypeAsync(Type type)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// Declared async void, so callers cannot await it or observe its exceptions. The scan runs
		/// as a Refresh, which becomes a minimal scan when the instance already has installed mods.
		/// </summary>
		public async void RunSmartScanAsync(Guid gameInstanceID, GameInstanceScanOptions options = null)
		{
			await ScheduleScanAsync(gameInstanceID, options, supportsSmartScan: true);
		}

		public async void RunFullScanAsync(Guid gameInstanceID, GameInstanceScanOptions options = null)
		{
			await ScheduleScanAsync(gameInstanceID, options, supportsSmartScan: false);
		}

		/// <summary>
		/// Null options default to no cache invalidation, no scanning during install and no
		/// completion notification. The work is handed to the executor keyed by the instance ID. An
		/// instance that is installing is skipped silently unless AllowDuringInstall is set.
		/// </summary>
		private async Task ScheduleScanAsync(Guid gameInstanceID, GameInstanceScanOptions options, bool supportsSmartScan = false)
		{
			options = (options ?? new GameInstanceScanOptions(invalidateCache: false, allowDuringInstall: false, showScanCompleteNotification: false));
			await _gameInstanceScanSingleTaskExecutor.ExecuteIfNoPendingAsync(gameInstanceID, async delegate
			{
				if (!_gameInstanceRepository.TryGet(gameInstanceID, out var instance))
				{
					_logger.Error($"Unable to scan game instance {gameInstanceID}. Game instance was not found in database");
					return;
				}
				if (options.AllowDuringInstall || !instance.IsInstalling)
				{
					await DoScanAsync(instance, options, supportsSmartScan);
				}
			});
		}

		/// <summary>
		/// Exceptions from the scan steps are caught and logged, so ScanStatus is always reset to
		/// None and the completion event always fires. LastRefreshAttempt is stamped even when the
		/// scan failed.
		/// </summary>
		private async Task DoScanAsync(IGameInstance gameInstance, GameInstanceScanOptions options, bool supportsSmartScan = false)
		{
			Stopwatch sw = Stopwatch.StartNew();
			_logger.Info("Starting Game Instance " + gameInstance.Name + " scan");
			GameInstanceScanStatus scanType = ((!supportsSmartScan) ? GameInstanceScanStatus.Full : GameInstanceScanStatus.Refresh);
			gameInstance.ScanStatus = scanType;
			bool scanFailed = false;
			try
			{
				gameInstance.TriggerScanStartedEvent();
				// These three tidy-up steps run before the minimal-or-full decision, so they also
				// run on minimal scans.
				ValidateLocalModsDisabledState(gameInstance);
				RemoveInvalidInstalls(gameInstance);
				RefreshWorkingCopies(gameInstance);
				// For example, a smart scan of an instance with 3 installed mods logs a minimal
				// scan and skips ScanAsync. A smart scan with 0 mods, or any full scan, runs
				// ScanAsync.
				if (ShouldRunMinimalScan(gameInstance, supportsSmartScan))
				{
					_logger.Info("Performing a minimal scan of " + gameInstance.Name);
				}
				else
				{
					_logger.Info("Performing a full scan of " + gameInstance.Name);
					await ScanAsync(gameInstance);
				}
				// The update check runs in both branches, after the mod list has been reconciled.
				await _projectUpdateService.CheckForUpdatesAsync(gameInstance, options.InvalidateCache);
				gameInstance.UpdateAutoUpdatable();
			}
			catch (Exception e)
			{
				scanFailed = true;
				_logger.Error(e, "Game instance " + gameInstance.Name + " scan failed");
			}
			gameInstance.LastRefreshAttempt = DateTime.Now;
			gameInstance.ScanStatus = GameInstanceScanStatus.None;
			// The notification flag is true only when nothing threw and the caller asked for a
			// notification.
			gameInstance.TriggerScanCompleteEvent(scanType, !scanFailed && options.ShowScanCompleteNotification);
			_logger.Info($"Completed game instance {gameInstance.Name} scan. Operation took {sw.ElapsedMilliseconds} ms");
		}

		private async Task ScanAsync(IGameInstance gameInstance)
		{
			ScanMods(gameInstance);
			if (gameInstance.SupportsAddonSync)
			{
				try
				{
					// A failure here is logged and not rethrown, so fingerprint matching below
					// still runs.
					await gameInstance.SyncProfile.SaveTransactionsAsync();
				}
				catch (Exception e)
				{
					_logger.Error(e, "GameInstance - Failed to save AddonSync transactions");
				}
			}
			bool foundNewInstalls = await _fingerprintService.ProcessMatchesAsync(gameInstance);
			// The snapshot is applied only when a sync profile exists, is ready and has auto-sync
			// turned on.
			if (gameInstance.SupportsAddonSync && gameInstance.SyncProfile != null && ((gameInstance.SyncProfile.IsReady && gameInstance.SyncProfile.PreferenceAutoSync) ? true : false))
			{
				try
				{
					await gameInstance.SyncProfile.ApplySnapshotAsync();
				}
				catch (Exception e)
				{
					_logger.Error(e, "GameInstance - Failed to apply AddonSync snapshot");
				}
			}
			if (gameInstance.SupportsAddonSync && gameInstance.SyncProfile != null && gameInstance.SyncProfile.IsReady && gameInstance.SyncProfile.PreferenceBackupSavedVariables)
			{
				try
				{
					await gameInstance.SyncProfile.AutoSaveBackupAsync();
				}
				catch (Exception e)
				{
					_logger.Error(e, "GameInstance - Failed to backup addon settings");
				}
			}
			gameInstance.UpdateAutoUpdatable();
			// The copy is taken before PostProcessMatches clears the cache, because the duplicate,
			// local-mod and file-path steps below need those results. It is null when the instance
			// has no cache.
			ScanResult[] copyOfCachedScanResults = gameInstance.CachedScanResults?.Values.ToArray();
			// The |= chain keeps any earlier true. If any step reports a change, the instance is
			// saved to disk.
			foundNewInstalls |= PostProcessMatches(gameInstance);
			RemoveRejectedInstalls(gameInstance);
			RemoveDuplicatesInstalls(gameInstance, copyOfCachedScanResults);
			EnrichModInstances(gameInstance);
			foundNewInstalls |= ProcessLocalModScanResults(gameInstance, copyOfCachedScanResults);
			ProcessModsFilePaths(gameInstance, copyOfCachedScanResults);
			if (foundNewInstalls)
			{
				gameInstance.SaveToDisk();
			}
		}

		/// <summary>
		/// For each mod with a folder, this gathers the on-disk paths of its modules plus its own
		/// file, then stores them with SetFilePaths. A module counts only when its fingerprint and
		/// its full path (or that path plus ".disabled") both match a scan result. For example,
		/// module "A" under C:\mods matches a result at "C:\mods\A.disabled", and that disabled
		/// path is what gets recorded.
		/// </summary>
		private void ProcessModsFilePaths(IGameInstance gameInstance, ScanResult[] copyOfCachedScanResults)
		{
			foreach (AddonInstance modInstance in gameInstance.InstalledMods)
			{
				if (modInstance.ModFolderDir == null)
				{
					continue;
				}
				HashSet<string> matchedFilesLocation = new HashSet<string>();
				string modFolderFullDir = modInstance.ModFolderDir.FullName;
				foreach (ModFileModule module in modInstance.InstalledFile.Modules)
				{
					// GetFullPath normalizes the combined path, because the comparison with
					// FoldernameFull below is an exact, case-sensitive string match.
					string moduleFoldernameFullPath = Path.GetFullPath(Path.Combine(modFolderFullDir, module.Foldername));
					ScanResult matchedScan = copyOfCachedScanResults.FirstOrDefault((ScanResult cachedScan) => cachedScan.Fingerprint == module.Fingerprint && (cachedScan.FoldernameFull == moduleFoldernameFullPath || cachedScan.FoldernameFull == moduleFoldernameFullPath + ".disabled"));
					if (matchedScan != null)
					{
						AddAllFilesInFolder(matchedScan.FoldernameFull, matchedFilesLocation);
					}
				}
				// A match on the bare or ".disabled" file name adds the path without the suffix.
				if (copyOfCachedScanResults.Any((ScanResult result) => result.Foldername == modInstance.FileNameOnDisk || result.Foldername == modInstance.FileNameOnDisk + ".disabled"))
				{
					matchedFilesLocation.Add(Path.Combine(modFolderFullDir, modInstance.FileNameOnDisk));
				}
				modInstance.SetFilePaths(matchedFilesLocation);
			}
		}

		/// <summary>
		/// A directory contributes itself and every file beneath it, recursively. A plain file
		/// contributes only itself. A path that no longer exists adds nothing.
		/// </summary>
		private void AddAllFilesInFolder(string path, HashSet<string> matchedFilesLocation)
		{
			if (Directory.Exists(path))
			{
				matchedFilesLocation.Add(path);
				string[] files = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).ToArray();
				foreach (string file in files)
				{
					matchedFilesLocation.Add(file);
				}
			}
			else if (File.Exists(path))
			{
				matchedFilesLocation.Add(path);
			}
		}

		/// <summary>
		/// Runs only for one game type ID. For every scan result that matched a known project,
		/// local mods at the same full path are removed, so the matched install is the one kept.
		/// </summary>
		private void RemoveDuplicatesInstalls(IGameInstance gameInstance, ICollection<ScanResult> copyOfCachedScanResults)
		{
			if (gameInstance.GameTypeID != 78062)
			{
				return;
			}
			foreach (ScanResult scanResult in copyOfCachedScanResults.Where((ScanResult x) => x.HasMatch))
			{
				RemoveInstalledModsByFullPath(gameInstance, scanResult.FoldernameFull);
			}
		}

		private void EnrichModInstances(IGameInstance gameInstance)
		{
			foreach (AddonInstance mod in gameInstance.InstalledMods)
			{
				mod.Tags = _installedModService.ExtractModTags(mod);
			}
		}

		private static void RefreshWorkingCopies(IGameInstance gameInstance)
		{
			foreach (AddonInstance addonInstance in gameInstance.InstalledAddonsByModID)
			{
				addonInstance.RefreshIsWorkingCopy();
			}
		}

		private static void ValidateLocalModsDisabledState(IGameInstance gameInstance)
		{
			foreach (AddonInstance item in from mod in gameInstance.InstalledMods
				where mod.IsLocal && mod.ModFolderDir != null
				select mod)
			{
				item.ValidateDisabledState();
			}
		}

		/// <summary>
		/// Invalid installs are gathered into an array before removal, because RemoveInstalledMod
		/// changes the collection being filtered. Each removal also raises an uninstall event.
		/// </summary>
		protected void RemoveInvalidInstalls(IGameInstance gameInstance)
		{
			Stopwatch sw = Stopwatch.StartNew();
			AddonInstance[] invalidInstalls = gameInstance.InstalledMods.Where((AddonInstance addon) => !addon.IsValidInstall()).ToArray();
			foreach (AddonInstance addon in invalidInstalls)
			{
				gameInstance.RemoveInstalledMod(addon);
				gameInstance.TriggerModUninstalledEvent(addon);
			}
			Dratavo.Logging.Logger.Info($"Processed {invalidInstalls.Length} invalid installed mods for {gameInstance.Name}. Operation took {sw.ElapsedMilliseconds} ms");
		}

		private bool ShouldRunMinimalScan(IGameInstance gameInstance, bool runSmartScan)
		{
			return runSmartScan && gameInstance.InstalledModsCount > 0;
		}

		/// <summary>
		/// Errors are logged and swallowed, so the rest of ScanAsync works with whatever results
		/// the cache holds.
		/// </summary>
		private void ScanMods(IGameInstance gameInstance)
		{
			Stopwatch sw = Stopwatch.StartNew();
			try
			{
				_fileScanService.ScanMods(gameInstance);
				_logger.Info($"Completed fingerprinting local mods for {gameInstance.Name}. Operation took {sw.ElapsedMilliseconds} ms");
			}
			catch (Exception ex)
			{
				_logger.Error(ex, $"An error has occurred during game instance {gameInstance.Guid} - {gameInstance.Name} fingerprint scan");
			}
		}

		/// <summary>
		/// The cache is cleared only on success. On an exception the failure is logged at Info
		/// level and false is returned, so this step alone never triggers a save.
		/// </summary>
		protected bool PostProcessMatches(IGameInstance gameInstance)
		{
			bool result = false;
			try
			{
				result = ProcessDirtyInstalls(gameInstance);
				UpdatAddonStatus(gameInstance);
				gameInstance.CachedScanResults.Clear();
				return result;
			}
			catch (Exception ex)
			{
				_logger.Info("Failure post process matches!", new
				{
					exception = ex
				});
				return false;
			}
		}

		/// <summary>
		/// Re-derives IsModified for each install that is not a working copy. The flag is reset to
		/// false first and set again only on evidence. The method returns true if any flag ends up
		/// different from its starting value.
		/// </summary>
		protected bool ProcessDirtyInstalls(IGameInstance gameInstance)
		{
			bool needToSave = false;
			IGameSpecifications gameSpecs = _gameSpecificationsService.GetGameSpecifications((GameId)gameInstance.GameTypeID);
			foreach (AddonInstance installedMod in gameInstance.InstalledAddonsByModID.Where((AddonInstance p) => !p.IsWorkingCopy))
			{
				bool originalValue = installedMod.IsModified;
				installedMod.SetIsModified(isModified: false);
				// Installs in sections the game specifications exclude are left unmarked.
				if (installedMod.CategorySection != null && gameSpecs.ExcludedModifiedCheckSectionIds.Contains(installedMod.CategorySection.Id))
				{
					continue;
				}
				// Mod packs are checked as a whole: the package fingerprint is compared with the
				// scan result keyed by the file name, in platform separators. A missing result
				// also marks the mod as modified.
				if (installedMod.PackageType == GameSectionPackageMapPackageType.ModPack)
				{
					string fileName = Path.GetFileName(installedMod.FileNameOnDisk);
					ScanResult scanResult = gameInstance.CachedScanResults.GetValueOrDefault(fileName.ToPlatformSeparators());
					if (scanResult == null)
					{
						_logger.Warn("Marking installed project " + installedMod.Name + " as modified because scan result is null");
						installedMod.SetIsModified(isModified: true);
					}
					else if (installedMod.CurrentFile.PackageFingerprint != scanResult.Fingerprint)
					{
						_logger.Warn($"Marking installed project {installedMod.Name} as modified because current file package fingerprint does not match scan result. {installedMod.CurrentFile.PackageFingerprint} != {scanResult.Fingerprint}");
						installedMod.SetIsModified(isModified: true);
					}
					if (originalValue != installedMod.IsModified)
					{
						needToSave = true;
					}
					continue;
				}
				foreach (ModFileModule module in installedMod.InstalledFile.Modules)
				{
					if (!gameSpecs.ShouldCheckModuleForModification(installedMod.CategorySection, module))
					{
						continue;
					}
					// For the Mod package type the prefix is stripped, so the key lines up with
					// how scan results are keyed.
					string sanitizedModuleName = module.Foldername;
					if (installedMod.PackageType == GameSectionPackageMapPackageType.Mod)
					{
						sanitizedModuleName = sanitizedModuleName.Replace("DratavoMod/", "");
					}
					ScanResult moduleScanResult = gameInstance.CachedScanResults.GetValueOrDefault(sanitizedModuleName.ToPlatformSeparators());
					if (moduleScanResult == null)
					{
						// Falls back to the disabled variant of the folder before concluding that
						// the module is missing.
						moduleScanResult = gameInstance.CachedScanResults.GetValueOrDefault(sanitizedModuleName.ToPlatformSeparators() + ".disabled");
					}
					if (moduleScanResult == null)
					{
						_logger.Warn("Marking installed project " + installedMod.Name + " as modified because scan result is null");
						installedMod.SetIsModified(isModified: true);
						// One missing module is enough to mark the mod, so the remaining modules
						// are not checked.
						break;
					}
					if (module.Fingerprint != moduleScanResult.Fingerprint)
					{
						_logger.Warn($"Marking installed project {installedMod.Name} as modified because module fingerprint does not match scan result. {module.Fingerprint} != {moduleScanResult.Fingerprint}");
						// A mismatch marks the mod only when exactly one installed addon has a
						// module with this folder name, compared case-insensitively. A folder
						// shared by two addons marks neither, and checking moves on to the next
						// module.
						if (gameInstance.InstalledAddonsByModID.Count((AddonInstance p) => p.InstalledFile.Modules.Exists((ModFileModule q) => string.Equals(q.Foldername, module.Foldername, StringComparison.InvariantCultureIgnoreCase))) != 1)
						{
							continue;
						}
						installedMod.SetIsModified(isModified: true);
						break;
					}
					// ManifestName is taken from a module whose fingerprint matched.
					if (installedMod.PackageType == GameSectionPackageMapPackageType.Mod)
					{
						installedMod.ManifestName = sanitizedModuleName;
					}
				}
				if (originalValue != installedMod.IsModified)
				{
					needToSave = true;
				}
			}
			return needToSave;
		}

		/// <summary>
		/// Status is not refreshed until the instance is initialized.
		/// </summary>
		protected void UpdatAddonStatus(IGameInstance gameInstance)
		{
			if (!gameInstance.IsInitialized)
			{
				return;
			}
			foreach (AddonInstance addon in gameInstance.InstalledAddonsByModID)
			{
				addon.RefreshStatus();
			}
		}

		/// <summary>
		/// Removes installs with no installed file, no folder, or a rejected project status. When
		/// sync is supported, a Delete transaction is recorded for each removed mod.
		/// </summary>
		protected void RemoveRejectedInstalls(IGameInstance gameInstance)
		{
			List<AddonInstance> invalidInstalls = new List<AddonInstance>();
			foreach (AddonInstance addon in gameInstance.InstalledAddonsByModID)
			{
				if (addon.InstalledFile == null || addon.ModFolderDir == null)
				{
					invalidInstalls.Add(addon);
				}
				else if (addon.InstalledFile.IsProjectStatusRejected())
				{
					_logger.Info($"Detected a rejected install: {addon.Name} ({addon.ModID})");
					invalidInstalls.Add(addon);
				}
			}
			foreach (AddonInstance addon in invalidInstalls)
			{
				gameInstance.RemoveInstalledMod(addon);
				if (gameInstance.SupportsAddonSync)
				{
					gameInstance.SyncProfile.SaveTransaction(SyncTransactionType.Delete, addon.ModID, 0);
				}
			}
		}

		/// <summary>
		/// Returns false, with nothing removed or added, when the game type has no file analyzer.
		/// Otherwise it first removes local mods that duplicate non-local installs, then analyzes
		/// the unmatched scan results.
		/// </summary>
		private bool ProcessLocalModScanResults(IGameInstance gameInstance, ICollection<ScanResult> copyOfCachedScanResults)
		{
			IGameModFileAnalyzer gameModFileAnalyzer = _gameModFileAnalyzerFactory.Create((GameId)gameInstance.GameTypeID);
			if (gameModFileAnalyzer == null)
			{
				return false;
			}
			HashSet<string> landeZoFilePaths = GetLandeZoFilePaths(gameInstance);
			bool result = RemoveLocalModsOwnedByLandeZo(gameInstance, landeZoFilePaths);
			// With no cached results there is nothing to analyze, but removals made above are
			// still reported.
			if (copyOfCachedScanResults == null || copyOfCachedScanResults.IsEmpty())
			{
				return result;
			}
			foreach (ScanResult scanResult in GetUndetectedScanResults(gameInstance, copyOfCachedScanResults, landeZoFilePaths))
			{
				try
				{
					ModMetadata modMetadata = gameModFileAnalyzer.Analyze(scanResult.FoldernameFull, scanResult.Foldername);
					// Null metadata means the analyzer did not recognise the entry as a mod.
					if (modMetadata == null)
					{
						continue;
					}
					AddonInstance existingModInstance = GetLocalModByFilename(gameInstance, scanResult.Foldername);
					// An existing local mod is replaced only when something changed. The new
					// instance reuses the old InstanceID, local state and group.
					if (!IsUnchangedLocalMod(existingModInstance, modMetadata, scanResult))
					{
						AddonInstance item = CreateLocalModInstance(gameInstance, modMetadata, scanResult, existingModInstance);
						gameInstance.AddModInstance(item);
						result = true;
						_logger.Info($"Added Local Mod instance {item.ID} to game instance {gameInstance.Guid} - {gameInstance.Name}");
					}
				}
				catch (Exception arg)
				{
					_logger.Error(arg, "An error occurred while attempting to extract mod data from " + scanResult.FoldernameFull);
				}
			}
			return result;
		}

		/// <summary>
		/// Collects the full paths of non-local installs in a set that ignores case, for the
		/// ownership checks below.
		/// </summary>
		private HashSet<string> GetLandeZoFilePaths(IGameInstance gameInstance)
		{
			return new HashSet<string>(from mod in gameInstance.InstalledMods
				where !mod.IsLocal && mod.InstalledFilePath != null
				select Path.GetFullPath(mod.InstalledFilePath), StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// A local mod whose file is also a non-local install's file is removed, with an uninstall
		/// event. Returns true if at least one was removed.
		/// </summary>
		private bool RemoveLocalModsOwnedByLandeZo(IGameInstance gameInstance, HashSet<string> landeZoFilePaths)
		{
			AddonInstance[] ownedLocalMods = gameInstance.InstalledMods.Where((AddonInstance mod) => mod.IsLocal && mod.InstalledFilePath != null && landeZoFilePaths.Contains(Path.GetFullPath(mod.InstalledFilePath))).ToArray();
			foreach (AddonInstance item in ownedLocalMods)
			{
				gameInstance.RemoveInstalledMod(item);
				gameInstance.TriggerModUninstalledEvent(item);
			}
			return ownedLocalMods.Length != 0;
		}

		/// <summary>
		/// Unchanged means the same package fingerprint, the same enabled state and the same module
		/// folder names in the same order. For example, modules ["a","b"] compared with paths
		/// ["b","a"] counts as changed. No existing instance also counts as changed.
		/// </summary>
		private static bool IsUnchangedLocalMod(AddonInstance existingModInstance, ModMetadata modMetadata, ScanResult result)
		{
			ProjectFile projectFile = existingModInstance?.InstalledFile;
			if (projectFile?.Modules != null && projectFile.PackageFingerprint == result.Fingerprint && existingModInstance.GetIsEnabled() == modMetadata.IsEnabled)
			{
				return projectFile.Modules.Select((ModFileModule module) => module.Foldername).SequenceEqual(modMetadata.ModulePaths);
			}
			return false;
		}

		/// <summary>
		/// Every module gets the package's fingerprint. The file name comes from LocalModMetadata
		/// when available and otherwise from the scan folder name.
		/// </summary>
		private AddonInstance CreateLocalModInstance(IGameInstance gameInstance, ModMetadata modMetadata, ScanResult result, AddonInstance existingModInstance)
		{
			List<ModFileModule> modFileModules = new List<ModFileModule>();
			foreach (string modulePath in modMetadata.ModulePaths)
			{
				modFileModules.Add(new ModFileModule(modulePath, result.Fingerprint, false));
			}
			ProjectFile file = ProjectFile.CreateLocalModFile((modMetadata as LocalModMetadata)?.FileName ?? result.Foldername, result.FileSize, modFileModules, result.Fingerprint, result.Foldername);
			AddonInstance addonInstance = gameInstance.CreateLocalModInstance(file, modMetadata.ThumbnailPath, modMetadata.Tags, modMetadata.Name, result.SectionPath, existingModInstance?.InstanceID, modMetadata.Author, modMetadata.IsEnabled);
			if (existingModInstance != null)
			{
				addonInstance.RestoreLocalState(existingModInstance);
				addonInstance.SetGroupId(existingModInstance.GroupId);
			}
			return addonInstance;
		}

		/// <summary>
		/// Matches local mods only, comparing InstalledFileNameOnDisk without regard to case.
		/// </summary>
		private static AddonInstance GetLocalModByFilename(IGameInstance gameInstance, string filename)
		{
			return gameInstance.InstalledMods.FirstOrDefault((AddonInstance mod) => mod.IsLocal && string.Equals(mod.InstalledFileNameOnDisk, filename, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// Keeps successful results that matched no project, are not a non-local install's file and
		/// are not already a known file of the instance, whether enabled or not.
		/// </summary>
		private List<ScanResult> GetUndetectedScanResults(IGameInstance gameInstance, ICollection<ScanResult> copyOfCachedScanResults, HashSet<string> landeZoFilePaths)
		{
			List<ScanResult> undetectedScanResults = new List<ScanResult>();
			foreach (ScanResult scanResult in copyOfCachedScanResults)
			{
				if (!scanResult.HasMatch && scanResult.Status == ScanResultStatus.Success && (scanResult.FoldernameFull == null || !landeZoFilePaths.Contains(Path.GetFullPath(scanResult.FoldernameFull))) && !gameInstance.IsFileExists(scanResult.FoldernameFull, checkEnabled: false))
				{
					undetectedScanResults.Add(scanResult);
				}
			}
			return undetectedScanResults;
		}

		/// <summary>
		/// Null entries and non-local mods at the path are left in place.
		/// </summary>
		private void RemoveInstalledModsByFullPath(IGameInstance gameInstance, string fullPath)
		{
			foreach (AddonInstance mod in gameInstance.GetInstalledModsByFilePath(fullPath))
			{
				if (mod != null && mod.IsLocal)
				{
					gameInstance.RemoveInstalledMod(mod);
					gameInstance.TriggerModUninstalledEvent(mod);
				}
			}
		}
	}
}
