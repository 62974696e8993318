/*
 * Installs one addon file into a game instance as an install task, optionally as a child of
 * another task. Run picks the file (the latest one when no file ID was given), fetches its
 * metadata, installs dependencies as child tasks, downloads the package to a temporary zip, and
 * unzips it unless the package type is used as a single file. It then creates or reuses the addon
 * instance, loads any install script, and copies files either by script or by package type before
 * finishing the instance and token. The steps pass temporary paths to each other through fields,
 * and the finally block in Run deletes them. The script must be read after unzipping, and the root
 * task's Completed handler sets the final token state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Common.Extensions;
using Dratavo.FenlaLia.Localization;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Addons.Models;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Addons.ServiceClient;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games;
using Dratavo.Radium.Utilities;
using Newtonsoft.Json;

namespace Dratavo.Radium.InstallManagement
{
	/// <summary>
	/// TAddon is the type that DoCreateAddonInstance casts the installed instance to. Run returns
	/// an AddonInstallCompletedEventArgs boxed as object.
	/// </summary>
	public class AddOnInstallTask<TAddon> : BaseInstallTask where TAddon : AddonInstance
	{
		/// <summary>
		/// Validates its input, then resolves the install path. A BrowsableAddon gets the game's
		/// addon install path, and an existing AddonInstance keeps its own FullPath. Anything else
		/// without an explicit path throws.
		/// </summary>
		public AddOnInstallTask(IInstallTask parentInstallTask, Guid gameInstanceID, BaseAddon addon, int? addonFileID, DirectoryInfo installPath = null, bool resetTokenWhenDone = true, WebHeaderCollection additionalHeaders = null, bool installDependencies = true, InstallTaskReportsStatusType? reportsStatus = default(InstallTaskReportsStatusType?), bool installDisabled = false)
		: base(parentInstallTask, reportsStatus)
		{
			if (gameInstanceID == default(Guid))
			{
				throw new ArgumentNullException("gameInstanceID");
			}
			if (addon == null)
			{
				throw new ArgumentNullException("addon");
			}
			// The file ID must be null or positive. Null leaves _addonFileID at 0, which Run reads
			// as "pick the latest file".
			if (addonFileID != null && addonFileID <= 0)
			{
				throw new ArgumentNullException("addonFileID");
			}
			ID = Utility.UniqueNumber;
			Addon = addon;
			// Links the addon to this task's token so its progress is visible on the addon.
			// DoFinish clears the link when _resetTokenWhenDone is set.
			Addon.InstallToken = Token;
			DownloadDate = DateTime.UtcNow;
			Progress = 0;
			GameInstanceId = gameInstanceID;
			_resetTokenWhenDone = resetTokenWhenDone;
			_installDisabled = installDisabled;
			// GameInstanceId is assigned above this line because the GameInstance property looks
			// the instance up by that ID on every access.
			if (installPath == null && addon is BrowsableAddon)
			{
				installPath = GameInstance.GetAddonInstallPath(addon);
			}
			else if (installPath == null && addon is AddonInstance)
			{
				installPath = (addon as AddonInstance).FullPath;
			}
			if (installPath == null)
			{
				throw new ArgumentNullException("installPath");
			}
			if (addonFileID != null)
			{
				_addonFileID = addonFileID.Value;
			}
			_installPath = installPath;
			_installDependencies = installDependencies;
			AdditionalHeaders = additionalHeaders;
			// Only the root task subscribes, so the final token state is set once, for the whole
			// tree of dependency child tasks.
			if (RootInstallTask == this)
			{
				RootInstallTask.Completed += RootInstallTaskOnCompleted;
			}
			Token.RollupProgress = true;
			// An addon that is already an installed instance makes this an update rather than a
			// fresh install.
			_changeReason = ((addon is AddonInstance) ? InstalledAddonsChangedReason.Updated : InstalledAddonsChangedReason.Installed);
		}

		/// <summary>
		/// Maps the root task's completion reason onto the shared token. Success marks it complete
		/// and saves the game instance to disk. Cancellation and error mark it inactive and
		/// complete, and an error also records a category and message.
		/// </summary>
		private void RootInstallTaskOnCompleted(InstallTaskCompletedEventArgs args)
		{
			IGameInstance gameInstance = base.GameInstance;
			if (gameInstance != null && Addon != null)
			{
				gameInstance.GetAddonById(Addon.ID);
			}
			InstallTaskCompletionReason reason = args.Reason;
			if (reason == InstallTaskCompletionReason.Successful)
			{
				if (gameInstance != null)
				{
					Token.CompletionResult = InstallTaskCompletionReason.Successful;
					Token.Progress = 1;
					gameInstance.SaveToDisk();
				}
				if (Addon != null)
				{
					Addon.ParentAddon.PrimaryCategory();
				}
			}
			else if (reason == InstallTaskCompletionReason.Cancelled)
			{
				SetStatus(InstallTaskStatus.Cancelling, "Cancelling...", "Cancelling...");
				Token.IsActive = false;
				Token.CompletionResult = InstallTaskCompletionReason.Cancelled;
				Token.IsComplete = true;
			}
			else if (reason == InstallTaskCompletionReason.Error && gameInstance != null)
			{
				SetStatus(InstallTaskStatus.Cancelling, "Cancelling...", "Cancelling...");
				// General is the default. The later type checks replace it, and
				// UnauthorizedAccessException does not derive from IOException, so at most one of
				// them applies.
				Token.ErrorReason = InstallTaskErrorReason.General;
				if (args.Exception is IOException)
				{
					Token.ErrorReason = InstallTaskErrorReason.IOException;
				}
				if (args.Exception is UnauthorizedAccessException)
				{
					Token.ErrorReason = InstallTaskErrorReason.Permissions;
				}
				Token.IsActive = false;
				// Falls back to a generic message when the completion carries no exception.
				Token.ErrorText = ((args.Exception == null) ? "Addon installation failed" : args.Exception.Message);
				Token.CompletionResult = InstallTaskCompletionReason.Error;
				Token.IsComplete = true;
			}
		}

		public int ID { get; set; }

		public string KindIconPath => "/ClientIcons/AddOnIcon.png";

		public string Name => Addon.Name;

		public string Description => InstallFile.FileName;

		public DateTime DownloadDate { get; set; }

		public string Empty => string.Empty;

		public string FileSize
		{
			get
			{
				return _fileSize;
			}
			set
			{
				_fileSize = value;
			}
		}

		public WebHeaderCollection AdditionalHeaders { get; set; }

		public BaseAddon Addon { get; set; }

		public Guid GameInstanceId { get; set; }

		/// <summary>
		/// Resolved on each access, so it is null if the instance is no longer in the database. Run
		/// checks this before any work.
		/// </summary>
		public IGameInstance GameInstance => GameInstanceDatabase.Instance.GetByGuid(GameInstanceId);

		public AddonFile InstallFile { get; set; }

		/// <summary>
		/// True only after DoGetScriptOverride has parsed valid script JSON.
		/// </summary>
		public bool HasInstallScript => _installScript != null;

		public override object Run()
		{
			try
			{
				if (GameInstance == null)
				{
					throw new InvalidOperationException("You cannot install an addon to a non-existent game instance!");
				}
				AttachUpdateFailureHandler();
				List<BrowsableAddon> manualDependencies = null;
				// Zero means the caller gave no file ID. The latest file, previews included, is
				// chosen. If a scan result matches its fingerprint, the existing folder name on
				// disk is reused.
				if (_addonFileID == 0)
				{
					SetStatus(InstallTaskStatus.DeterminingFile, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_FindingLatest, "Determining file...");
					AddonFile latestFile = GameInstance.GetLatestFile(Addon, includePreview: true);
					if (latestFile == null)
					{
						throw new ArgumentNullException("file");
					}
					ScanResult scanResultByFingerprint = GameInstance.GetScanResultByFingerprint(latestFile.PackageFingerprint);
					if (scanResultByFingerprint != null)
					{
						latestFile.FileNameOnDisk = scanResultByFingerprint.Foldername;
					}
					_addonFileID = latestFile.Id;
				}
				// A caller may preset InstallFile; otherwise it is fetched from the service by
				// addon and file ID.
				if (InstallFile == null)
				{
					DoGetAddOnfile();
				}
				if (_installDependencies)
				{
					manualDependencies = DoInstallDependencies();
				}
				// A dependency (non-root) task skips downloading when any module of the file is a
				// working copy at the install path. It returns SuccessSkipWorkingCopy without
				// calling DoFinish, so the token is left as it is.
				if (!IsRootTask && InstallFile != null && InstallFile.Modules.Any((AddonFileModule module) => module.IsWorkingCopy(_installPath.ToString())))
				{
					AddonInstance addonInstance = GameInstance.GetAddonById(Addon.ID) ?? DoCreateAddonInstance();
					return new AddonInstallCompletedEventArgs(addonInstance, AddonInstallCode.SuccessSkipWorkingCopy, false, null);
				}
				// The order matters here. Unzip needs the zip, the script lookup needs the
				// unzipped folder, and the copy needs both the instance and the script decision.
				DoDownload();
				DoUnzip();
				TAddon installedInstance = DoCreateAddonInstance();
				DoGetScriptOverride(installedInstance);
				DoFileCopy(installedInstance);
				DoFinish(installedInstance, successful: true);
				// Manual dependencies can only be present when InstallFile.IsAlternate; otherwise
				// DoInstallDependencies throws instead. The message lists each dependency's web
				// address wrapped in Hyperlink tags, one per line.
				if (manualDependencies != null && manualDependencies.Any())
				{
					string message = $"Install successful, but incomplete.\r\n\r\nThe following dependencies must be installed manually: \r\n\r\n- {string.Join("\r\n- ", manualDependencies.Select((BrowsableAddon d) => d.WebSiteURL).Select((string l) => $"<Hyperlink>{l}</Hyperlink>"))}";
					return new AddonInstallCompletedEventArgs(installedInstance, AddonInstallCode.SuccessMissingDependencyFiles, GameInstance.IsAddonInstalled(Addon.ID), message);
				}
				return new AddonInstallCompletedEventArgs(installedInstance, AddonInstallCode.Success, GameInstance.IsAddonInstalled(Addon.ID), null);
			}
			finally
			{
				// Runs on success and on failure alike, removing the temporary zip, the backup and
				// the unzipped folder.
				DoCleanup();
			}
		}

		/// <summary>
		/// Only for updates, where Addon is already an installed instance. An error completion
		/// stamps the attempt time, and a successful one gets its dates from DoFinish.
		/// </summary>
		private void AttachUpdateFailureHandler()
		{
			if (!(Addon is AddonInstance addonInstance))
			{
				return;
			}
			Completed += delegate (InstallTaskCompletedEventArgs args)
			{
				if (args.Reason == InstallTaskCompletionReason.Error)
				{
					addonInstance.DateLastUpdateAttempted = DateTime.UtcNow;
				}
			};
		}

		protected void DoGetAddOnfile()
		{
			SetStatus(InstallTaskStatus.GettingFile, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_GetFromService, "Getting file...");
			AddonFile file = null;
			// Throwing inside the delegate makes a null service response count as a failed attempt
			// for the retry helper.
			Retry.Do(delegate
			{
				file = AddonServiceClient.Instance.GetAddonFile(Addon.ID, _addonFileID).Response;
				if (file == null)
				{
					throw new Exception($"Unable to get Addon: {Addon.Name} ({Addon.ID}) - File ID: {_addonFileID}");
				}
			}, TimeSpan.FromSeconds(2.0), "AddOnInstallTask.DoGetAddOnFile", 2);
			// This guard repeats the null check outside the retry block, so InstallFile is never
			// assigned null however the helper ends.
			if (file == null)
			{
				throw new Exception($"Unable to get Addon: {Addon.Name} ({Addon.ID}) - File ID: {_addonFileID}");
			}
			Logger.Info($"Installing addon '{Addon.Name}' ({Addon.ID}). File: '{file.FileName}' {file.Id} from {file.DownloadUrl}", null);
			InstallFile = file;
		}

		private void DoDownload()
		{
			if (Addon == null)
			{
				throw new Exception("Addon should not be null", new NullReferenceException());
			}
			if (InstallFile == null)
			{
				throw new Exception("AddonFile should not be null", new NullReferenceException());
			}
			// The download goes to a fresh temp file. For McAddon and McEspStructure packages,
			// this file itself is later copied to the target unchanged.
			_zippedFilename = Utility.GetNextTempfile(".zip");
			SetStatus(InstallTaskStatus.Downloading, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DownloadingMask.FormatWith(Addon.Name), "Downloading...");
			Download(new Uri(InstallFile.DownloadUrl, UriKind.Absolute), _zippedFilename, AdditionalHeaders, ReportsStatusType, 2, 10);
		}

		private void DoUnzip()
		{
			// These package types are not expanded. _unzippedFolder stays null, so the script
			// lookup uses only service metadata and cleanup skips the folder.
			if (Addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.McAddon || Addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.McEspStructure)
			{
				return;
			}
			CheckCancellation();
			SetStatus(InstallTaskStatus.Unzipping, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_UnzippingMask.FormatWith(Addon.Name), "Unzipping...");
			// A unique number gives each run its own extraction folder under the temp path.
			_unzippedFolder = Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString());
			Unzip(new FileInfo(_zippedFilename), new DirectoryInfo(_unzippedFolder), null, ReportsStatusType, 10);
		}

		/// <summary>
		/// Installs the file's dependencies, ignoring self-references, and refreshes the cache for
		/// all dependency IDs in one call before the loop. Each one not yet installed and
		/// acceptable for this file is looked up. With no latest file it is collected for manual
		/// install, or it fails the task unless the file is an alternate. Otherwise it runs as a
		/// child task with default path and dependency installation, so dependencies recurse.
		/// Example: self, an installed B and a C without files on an alternate file returns [C].
		/// </summary>
		private List<BrowsableAddon> DoInstallDependencies()
		{
			AddonFileDependency[] dependencies = InstallFile.Dependencies.Where((AddonFileDependency a) => a.AddonId != Addon.ID).ToArray();
			List<int> dependencyIds = dependencies.Select((AddonFileDependency p) => p.AddonId).ToList();
			GameInstance.AddonDatabase.UpdateCache(dependencyIds, false);
			List<BrowsableAddon> manualDependencies = new List<BrowsableAddon>();
			foreach (AddonFileDependency addonFileDependency in dependencies)
			{
				if (!GameInstance.IsAddonInstalled(addonFileDependency.AddonId) && addonFileDependency.IsAcceptable(InstallFile))
				{
					BrowsableAddon addonById = GameInstance.AddonDatabase.GetAddonById(addonFileDependency.AddonId, true);
					if (addonById == null)
					{
						throw new Exception("Unable to install dependency. The following addon ID could not be found in the database: " + addonFileDependency.AddonId);
					}
					AddonFile latestFile = GameInstance.GetLatestFile(addonById, includePreview: true);
					if (latestFile == null)
					{
						manualDependencies.Add(addonById);
						if (!InstallFile.IsAlternate)
						{
							Exception reason = new Exception("Install failed. Unable to install the following addon dependency:\r\n\t'" + addonById.Name + "' - " + addonById.WebSiteURL);
							// The completion args travel inside the exception, so the catcher gets
							// the FailedMissingDependencyFiles code and message.
							AddonInstallCompletedEventArgs addonInstallCompletedEventArgs = new AddonInstallCompletedEventArgs(null, AddonInstallCode.FailedMissingDependencyFiles, GameInstance.IsAddonInstalled(Addon.ID), "Unable to install dependency. A latest file could not be found for the following addon ID: " + addonFileDependency.AddonId);
							throw new InstallTaskFailedException(reason, addonInstallCompletedEventArgs, addonInstallCompletedEventArgs.Message);
						}
					}
					else
					{
						RunChild(new AddOnInstallTask<TAddon>(this, GameInstanceId, addonById, latestFile.Id, null, _resetTokenWhenDone, AdditionalHeaders));
					}
				}
			}
			return manualDependencies;
		}

		/// <summary>
		/// Reuses the addon when it is already an installed instance (an update); otherwise it
		/// creates one from the addon ID and the chosen file. The cast throws if the instance is
		/// not a TAddon.
		/// </summary>
		private TAddon DoCreateAddonInstance()
		{
			return (TAddon)((object)Addon as AddonInstance ?? GameInstance.CreateAddonInstance(Addon.ID, InstallFile));
		}

		/// <summary>
		/// On the unsuccessful path, an instance that is not a valid install is uninstalled and
		/// nothing else changes. On success, it records dates, the installed file and status,
		/// applies the disabled flag, hands the instance to the game and completes the token.
		/// </summary>
		private void DoFinish(AddonInstance addonInstance, bool successful, bool userCancel = false)
		{
			if (!successful)
			{
				if (!addonInstance.IsValidInstall())
				{
					addonInstance.Uninstall(true, true, false, true);
				}
				return;
			}
			// Both dates get the same timestamp, so a successful install never shows a later
			// failed attempt.
			addonInstance.DateUpdated = DateTime.UtcNow;
			addonInstance.DateLastUpdateAttempted = addonInstance.DateUpdated;
			addonInstance.InstalledFile = InstallFile;
			// An ignored addon keeps its Ignored status rather than being flagged as recently
			// updated.
			if (addonInstance.Status != AddonStatus.Ignored)
			{
				addonInstance.SetStatus(AddonStatus.RecentlyUpdated, raiseEvent: false);
			}
			// For Folder and Scenario packages, the category section gets the game install path as
			// its directory when it has none and the package held any named top-level folder. Only
			// the first such folder can change it.
			if (Addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.Folder || Addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.Scenario)
			{
				string[] directories = Directory.GetDirectories(_unzippedFolder);
				foreach (string path in directories)
				{
					if (!string.IsNullOrEmpty(Path.GetFileName(path)))
					{
						CategorySection categorySection = Addon.ParentAddon.CategorySection;
						if (categorySection.Directory == null)
						{
							categorySection.SetDirectory(GameInstance.InstallPath);
						}
					}
				}
			}
			// Toggling happens after the copy. For single-file packages, the ".disabled" suffix
			// added in DoStandardCopy already marks the file.
			if (_installDisabled)
			{
				addonInstance.ToggleDisabled(raiseEvent: false);
			}
			GameInstance.ProcessInstalledAddon(addonInstance);
			if (IsRootTask || _installDependencies)
			{
				Token.IsActive = false;
				Token.Progress = 100;
				Token.IsComplete = true;
			}
			if (_resetTokenWhenDone)
			{
				Addon.InstallToken = null;
			}
		}

		/// <summary>
		/// Copies each module folder that exists under the addon's path into a new temp folder,
		/// keeping module folder names. The path is returned even when nothing was copied, and
		/// DoFileRestore later copies its contents back.
		/// </summary>
		private string BackupFiles(AddonInstance addon)
		{
			string backupPath = Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString());
			AddonFileModule[] modules = InstallFile.Modules;
			foreach (AddonFileModule addonFileModule in modules)
			{
				string moduleFolder = Path.Combine(addon.FullPath.FullName, addonFileModule.Foldername);
				if (Directory.Exists(moduleFolder))
				{
					FileUtility.CopyFolder(moduleFolder, backupPath + Path.DirectorySeparatorChar + addonFileModule.Foldername, false, true);
				}
			}
			return backupPath;
		}

		/// <summary>
		/// Service metadata is read first, and a script file inside the unzipped package replaces
		/// it. Invalid JSON is only logged, leaving _installScript null so the standard copy runs.
		/// </summary>
		private void DoGetScriptOverride(AddonInstance addon)
		{
			string scriptJson = string.Empty;
			if (InstallFile.HasInstallScript)
			{
				scriptJson = InstallFile.InstallMetadata;
			}
			if (_unzippedFolder != null)
			{
				string path = Path.Combine(_unzippedFolder, AddonConstants.AddonFileInstallMetadataScriptName);
				if (File.Exists(path))
				{
					scriptJson = File.ReadAllText(path);
				}
			}
			if (string.IsNullOrEmpty(scriptJson))
			{
				return;
			}
			try
			{
				_installScript = JsonConvert.DeserializeObject<AddonFileInstallMetadata>(scriptJson);
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, "client_script.json found, but it contains invalid data", null);
			}
		}
		
		private void DoFileCopy(AddonInstance addonInstance)
		{
			if (HasInstallScript)
			{
				DoScriptCopy(addonInstance);
			}
			else
			{
				DoStandardCopy(addonInstance);
			}
		}

		/// <summary>
		/// Copies by package type. Only Folder packages are backed up first. On any failure the
		/// backup, if taken, is restored; a restore error is logged, and the original exception is
		/// rethrown.
		/// </summary>
		private void DoStandardCopy(AddonInstance addon)
		{
			try
			{
				CheckCancellation();
				if (Addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.Folder)
				{
					_backupFolder = BackupFiles(addon);
				}
				DirectoryInfo fullPath = addon.FullPath;
				if (fullPath == null)
				{
					string missingPathMessage = "Unable to install addon, due to a missing install path!";
					Logger.Warn(missingPathMessage, new
					{
						addonID = Addon.ID
					});
					throw new Exception(missingPathMessage);
				}
				string fullName = fullPath.FullName;
				SetStatus(InstallTaskStatus.CopyFiles, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_CopyingFiles, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_CopyingFiles);
				// Single-file package types: the previously installed file is removed and the
				// downloaded zip is copied as one file into the addon folder.
				if (Addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.McAddon || Addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.McEspStructure)
				{
					if (addon.InstalledFilePath != null && File.Exists(addon.InstalledFilePath))
					{
						File.Delete(addon.InstalledFilePath);
					}
					// The file name is the last segment of the download URL string, for example
					// ".../files/pack-1.2.jar" gives "pack-1.2.jar".
					string fileName = Path.GetFileName(InstallFile.DownloadUrl) ?? string.Empty;
					if (_installDisabled)
					{
						fileName += ".disabled";
					}
					if (!Directory.Exists(fullName))
					{
						Directory.CreateDirectory(fullName);
					}
					DeleteExistingMCJarFile(addon);
					string targetFile = Path.Combine(fullName, fileName);
					// An existing file with the target name is kept, not overwritten.
					if (File.Exists(targetFile))
					{
						Logger.Info($"File {fileName} already exists...skipping", null);
					}
					else
					{
						File.Copy(_zippedFilename, targetFile);
					}
				}
				else if (Addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.Scenario)
				{
					CopyFolder(new DirectoryInfo(_unzippedFolder), _installPath, null, overWrite: true, contentsOnly: false, skipZipHandling: true, InstallTaskReportsStatusType.NumericOnly);
				}
				else if (Addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.Folder)
				{
					// For Folder packages, the addon's current files are deleted before the new
					// tree is copied over the install path.
					addon.DeleteFiles();
					CopyFolder(new DirectoryInfo(_unzippedFolder), _installPath, null, overWrite: true, contentsOnly: false, skipZipHandling: true, InstallTaskReportsStatusType.NumericOnly);
				}
				else
				{
					CopyFolder(new DirectoryInfo(_unzippedFolder), _installPath, null, overWrite: true, contentsOnly: false, skipZipHandling: true, InstallTaskReportsStatusType.NumericOnly);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "File Copy Failure!");
				try
				{
					if (_backupFolder != null)
					{
						DoFileRestore(addon);
					}
				}
				catch (Exception restoreEx)
				{
					Logger.Error(restoreEx, "File Restore Failure!");
				}
				throw;
			}
		}

		/// <summary>
		/// Uses the instance registered under the same ID, not necessarily the passed object. It
		/// deletes that instance's installed file only when the file exists and its extension is
		/// exactly ".jar", with a case-sensitive comparison. Errors are logged and swallowed so the
		/// install continues.
		/// </summary>
		private void DeleteExistingMCJarFile(AddonInstance addon)
		{
			try
			{
				AddonInstance addonById = GameInstance?.GetAddonById(addon.ID);
				if (addonById == null)
				{
					return;
				}
				if (!File.Exists(addonById.InstalledFilePath))
				{
					return;
				}
				if (Path.GetExtension(addonById.InstalledFilePath) != ".jar")
				{
					return;
				}
				Logger.Info("Delete existing addon version file '" + addonById.InstalledFilePath + "'", null);
				File.Delete(addonById.InstalledFilePath);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Install mod task: delete existing Minecraft jar file error");
			}
		}

		/// <summary>
		/// Script installs are allowed only for Folder packages. Existing module folders are backed
		/// up and the addon's files deleted. Each script item is then copied: a single file,
		/// optionally renamed by As, or a filtered folder tree. Every written path is recorded in
		/// InstalledTargets, and a failure restores the backup.
		/// </summary>
		private void DoScriptCopy(AddonInstance addonInstance)
		{
			try
			{
				CheckCancellation();
				if (Addon.ParentAddon.PackageType != GameSectionPackageMapPackageType.Folder)
				{
					string wrongTypeMessage = "Can only execute install scripts on folder type packages.";
					Logger.Warn(wrongTypeMessage, new
					{
						addonID = Addon.ID
					});
					throw new Exception(wrongTypeMessage);
				}
				if (addonInstance.FullPath == null)
				{
					string missingPathMessage = "Unable to install addon, due to a missing install path!";
					Logger.Warn(missingPathMessage, new
					{
						addonID = Addon.ID
					});
					throw new Exception(missingPathMessage);
				}
				SetStatus(InstallTaskStatus.CopyFiles, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_CopyingFiles, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_CopyingFiles);
				_backupFolder = BackupFiles(addonInstance);
				addonInstance.DeleteFiles();
				List<FolderCopyTarget> folderCopyTargets = GetFolderCopyTargets(addonInstance);
				Logger.Debug("Starting file copy", null);
				foreach (FolderCopyTarget item in folderCopyTargets)
				{
					if (item.Source.IsFile())
					{
						string fileName = Path.GetFileName(item.Source.ToString());
						if (item.InstallItem.As != null)
						{
							fileName = item.InstallItem.As;
						}
						Logger.Debug("Copying file " + fileName, null);
						// CombineWithinTarget rejects names that escape the target, for example an
						// As value of "..\\other.dll".
						string targetPath = CombineWithinTarget(item.Target, fileName);
						string directoryName = Path.GetDirectoryName(targetPath);
						if (!Directory.Exists(directoryName))
						{
							Directory.CreateDirectory(directoryName);
						}
						((FileInfo)item.Source).CopyTo(targetPath, overwrite: true);
						addonInstance.InstalledTargets.Add(targetPath);
					}
					else
					{
						string target = item.Target;
						DoFilteredFolderCopy(addonInstance, (DirectoryInfo)item.Source, new DirectoryInfo(target), item.InstallItem.As, item.InstallItem.Filter, item.InstallItem.FilterRegexp);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "File Copy Failure!");
				try
				{
					if (_backupFolder != null)
					{
						DoFileRestore(addonInstance);
					}
				}
				catch (Exception restoreEx)
				{
					Logger.Error(restoreEx, "File Restore Failure!");
				}
				throw;
			}
		}

		/// <summary>
		/// Copies source into target under the rename or the source's own name. Subfolders are
		/// copied recursively, and the rename applies only at the top level, since recursion passes
		/// null. A folder is recorded only when it directly holds files. Names are lowercased
		/// before filtering, so filter list entries must be lowercase to match; for example,
		/// "readme.txt" skips "README.txt".
		/// </summary>
		private void DoFilteredFolderCopy(AddonInstance addonInstance, DirectoryInfo source, DirectoryInfo target, string rootFolderRename = null, List<string> filter = null, List<string> filter_regexp = null)
		{
			string targetFolder = CombineWithinTarget(target.FullName, string.IsNullOrEmpty(rootFolderRename) ? source.Name : rootFolderRename);
			if (!Directory.Exists(targetFolder))
			{
				Directory.CreateDirectory(targetFolder);
			}
			DirectoryInfo[] directories = source.GetDirectories();
			foreach (DirectoryInfo directoryInfo in directories)
			{
				if (!IsItemFiltered(directoryInfo.Name.ToLower(), filter, filter_regexp))
				{
					DoFilteredFolderCopy(addonInstance, directoryInfo, new DirectoryInfo(targetFolder), null, filter, filter_regexp);
				}
			}
			FileInfo[] files = source.GetFiles();
			if (files.Length != 0)
			{
				Directory.CreateDirectory(targetFolder);
				addonInstance.InstalledTargets.Add(targetFolder);
			}
			foreach (FileInfo fileInfo in files)
			{
				if (!IsItemFiltered(fileInfo.Name.ToLower(), filter, filter_regexp))
				{
					string targetFile = Path.Combine(targetFolder, fileInfo.Name);
					fileInfo.CopyTo(targetFile, overwrite: true);
					addonInstance.InstalledTargets.Add(targetFile);
				}
			}
		}

		/// <summary>
		/// Normalises both paths and accepts the result only if it equals the root or lies under
		/// the root plus a separator. The separator stops "C:\G\Mod" from accepting "C:\G\ModX".
		/// Example: target "C:\G\A" with name "..\B" resolves to "C:\G\B" and throws.
		/// </summary>
		private static string CombineWithinTarget(string target, string name)
		{
			string root = Path.GetFullPath(target).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string path = Path.GetFullPath(Path.Combine(root + Path.DirectorySeparatorChar, name));
			if (!string.Equals(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), root, StringComparison.InvariantCultureIgnoreCase) && !path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
			{
				throw new Exception("Install script item resolves outside of its install target. Aborting.");
			}
			return path;
		}

		/// <summary>
		/// The exact-name list is checked first, with case-sensitive Contains. Each regex is then
		/// tried, and the first match logs and returns true. Regex.IsMatch is unanchored, so the
		/// pattern "bak" matches "x.bak.txt", and an invalid pattern throws.
		/// </summary>
		public bool IsItemFiltered(string item, List<string> filter = null, List<string> filter_regexp = null)
		{
			if (filter != null && filter.Contains(item))
			{
				return true;
			}
			if (filter_regexp != null)
			{
				foreach (string pattern in filter_regexp)
				{
					if (Regex.IsMatch(item, pattern))
					{
						Logger.Debug("Skipping item " + item + " due to filter expression '" + pattern + "'", null);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns an empty list when there is no script or it has no items. Items without a
		/// resolvable source are skipped, and script order is kept, so later items overwrite
		/// earlier ones.
		/// </summary>
		public List<FolderCopyTarget> GetFolderCopyTargets(AddonInstance addon)
		{
			List<FolderCopyTarget> list = new List<FolderCopyTarget>();
			if (_installScript == null || _installScript.Install.Count == 0)
			{
				Logger.Warn("Install script has nothing to do!", null);
				return list;
			}
			foreach (AddonFileInstallMetadataItem item in _installScript.Install)
			{
				FileSystemInfo installSource = GetInstallSource(item);
				if (installSource == null)
				{
					Logger.Warn("No source file/folder found for install script item...skipping.", item);
					continue;
				}
				string installTarget = GetInstallTarget(item);
				if (installTarget == null)
				{
					Logger.Warn("No target file/folder found for install script item...skipping.", item);
				}
				list.Add(new FolderCopyTarget(installSource, installTarget, item));
			}
			return list;
		}

		/// <summary>
		/// Searches the unzipped folder with precedence Source, then Find, then FindRegexp. Source
		/// matches a pattern in the top level only. Find searches files and folders recursively.
		/// FindRegexp tests folder names only, recursively, returning the first match. Lookup
		/// errors are wrapped with the item attached.
		/// </summary>
		private FileSystemInfo GetInstallSource(AddonFileInstallMetadataItem item)
		{
			if (item.Source == null && item.Find == null && item.FindRegexp == null)
			{
				return null;
			}
			FileSystemInfo fileSystemInfo = null;
			DirectoryInfo directoryInfo = null;
			try
			{
				directoryInfo = new DirectoryInfo(_unzippedFolder);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Could not get root folder " + _unzippedFolder);
				throw;
			}
			try
			{
				if (item.Source != null)
				{
					return directoryInfo.GetFileSystemInfos(item.Source).FirstOrDefault();
				}
				if (item.Find != null)
				{
					return directoryInfo.GetFileSystemInfos(item.Find, SearchOption.AllDirectories).FirstOrDefault();
				}
				if (item.FindRegexp != null)
				{
					DirectoryInfo[] directories = directoryInfo.GetDirectories("*", SearchOption.AllDirectories);
					foreach (DirectoryInfo directory in directories)
					{
						if (Regex.IsMatch(directory.Name, item.FindRegexp))
						{
							fileSystemInfo = directory;
							break;
						}
					}
					return fileSystemInfo;
				}
				return fileSystemInfo;
			}
			catch (Exception ex)
			{
				throw new InstallTaskFailedException(ex, item, "Error fetching installation source");
			}
		}

		/// <summary>
		/// Resolves the target relative to the game install path and rejects anything outside it. A
		/// separator is appended to both sides before StartsWith so the root itself passes and
		/// sibling prefixes fail. Example: install "D:\Game" with Target "Mods" gives
		/// "D:\Game\Mods"; "..\Other" gives "D:\Other" and throws.
		/// </summary>
		private string GetInstallTarget(AddonFileInstallMetadataItem item)
		{
			if (item.Target == null)
			{
				return null;
			}
			DirectoryInfo directoryInfo;
			try
			{
				directoryInfo = new DirectoryInfo(GameInstance.InstallPath);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Error determining root folder for installation target");
				throw;
			}
			try
			{
				string targetPath = default(string);
				if (item.Target != null)
				{
					targetPath = Path.GetFullPath(Path.Combine(directoryInfo.FullName, item.Target));
					if (!(targetPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).StartsWith(directoryInfo.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
					{
						throw new Exception("Install script attempted relative path manipulation. If you see this error please contact the LandeZo team. Aborting.");
					}
				}
				return targetPath;
			}
			catch (Exception ex)
			{
				throw new InstallTaskFailedException(ex, item, "Error determining installation target");
			}
		}

		/// <summary>
		/// Copies the backup's contents directly under the addon path, since module folders were
		/// backed up by name. Files already present there are not overwritten.
		/// </summary>
		private void DoFileRestore(AddonInstance addon)
		{
			Logger.Info("Restoring backup for failed install", new
			{
				_backupFolder
			});
			CopyFolder(new DirectoryInfo(_backupFolder), addon.FullPath, null, overWrite: false, contentsOnly: true, skipZipHandling: true);
		}

		/// <summary>
		/// Tries the delete up to three times, 500 ms apart, for example while another process
		/// still holds the zip. After the third failure it logs the last exception instead of
		/// throwing.
		/// </summary>
		private void DoCleanupZip()
		{
			if (_zippedFilename == null || !File.Exists(_zippedFilename))
			{
				return;
			}
			SetStatus(InstallTaskStatus.DeleteTempZip, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTemporaryZip, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTemporaryZip);
			Exception exception = null;
			for (int i = 1; i <= 3; i++)
			{
				try
				{
					File.Delete(_zippedFilename);
				}
				catch (Exception ex)
				{
					exception = ex;
					Thread.Sleep(500);
					continue;
				}
				// Reached only after a successful delete, ending the retry loop.
				return;
			}
			Logger.Error(exception, "Unable to delete downloaded package");
		}

		private void DoCleanupBackup()
		{
			if (_backupFolder == null || !Directory.Exists(_backupFolder))
			{
				return;
			}
			SetStatus(InstallTaskStatus.DeleteBeckupFolder, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingBackupFolder, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingBackupFolder);
			DeleteFolder(new DirectoryInfo(_backupFolder), null, true);
		}

		private void DoCleanupUnzipped()
		{
			if (_unzippedFolder == null || !Directory.Exists(_unzippedFolder))
			{
				return;
			}
			SetStatus(InstallTaskStatus.DeletingTempFolder, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTempFolder, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTempFolder);
			DirectoryInfo directoryInfo = new DirectoryInfo(_unzippedFolder);
			bool overrideSkipZipHandling = true;
			InstallTaskReportsStatusType? reportStatus = InstallTaskReportsStatusType.None;
			DeleteFolder(directoryInfo, null, overrideSkipZipHandling, null, reportStatus);
		}

		/// <summary>
		/// Each step has its own try block, so one failing deletion neither skips the others nor
		/// throws out of Run's finally block.
		/// </summary>
		private void DoCleanup()
		{
			try
			{
				DoCleanupZip();
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Unable to delete downloaded package");
			}
			try
			{
				DoCleanupBackup();
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Unable to delete backup folder");
			}
			try
			{
				DoCleanupUnzipped();
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Unable to delete unzipped folder");
			}
		}

		/// <summary>
		/// Tasks match on game instance, addon ID and file ID. A task created without a file ID
		/// compares as 0 until Run resolves the latest file.
		/// </summary>
		public override bool IsSameAs(IInstallTask installTask)
		{
			if (!(installTask is AddOnInstallTask<TAddon> addOnInstallTask))
			{
				return false;
			}
			if (GameInstanceId == addOnInstallTask.GameInstanceId && Addon.ID == addOnInstallTask.Addon.ID)
			{
				return _addonFileID == addOnInstallTask._addonFileID;
			}
			return false;
		}

		private static readonly LogCategory Logger = new LogCategory("AddonInstalltask");

		/// <summary>
		/// 0 until a file is chosen, either by the constructor argument or by Run.
		/// </summary>
		private int _addonFileID;

		private readonly bool _installDependencies;

		private readonly bool _resetTokenWhenDone;

		private readonly bool _installDisabled;

		/// <summary>
		/// Destination for the folder copies; resolved once in the constructor and never null
		/// afterwards.
		/// </summary>
		private readonly DirectoryInfo _installPath;

		private AddonFileInstallMetadata _installScript;

		public const string HashFilename = ".dratavo-hash";

		/// <summary>
		/// Null until DoDownload runs; each cleanup step checks its path for null and existence.
		/// </summary>
		private string _zippedFilename;

		private string _unzippedFolder;

		private string _backupFolder;

		/// <summary>
		/// Updated when the task began with an existing instance, Installed otherwise.
		/// </summary>
		public InstalledAddonsChangedReason _changeReason = InstalledAddonsChangedReason.Installed;

		private string _fileSize = string.Empty;
	}
}
