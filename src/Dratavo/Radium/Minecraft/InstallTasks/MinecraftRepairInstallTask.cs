/*
 * Five tasks built on BaseInstallTask repair, install and report on Minecraft installs.
 * MinecraftRepairInstallTask moves the whole install root into a timestamped folder under
 * Backups/Installs beside it. MinecraftRepairVersionInstallTask deletes the mod loader's libraries
 * and the profile version folder, then reinstalls through MinecraftVersionInstallTask. That task
 * runs MinecraftInstallTask and the mod loader installer as children, then saves the instance.
 * MinecraftSubmitCrashlogTask zips one named crash log into the temp folder and uploads it with an
 * HTTP PUT. ModpackInstallTask needs Initialize before Run, and it cleans up and reports through
 * MinecraftPubSub when the root task completes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Extensions;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.Events;
using Dratavo.Radium.Minecraft.Installers;
using Dratavo.Radium.Minecraft.Models;
using Dratavo.Radium.Utilities;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
	/// <summary>
	/// Leaves the install root empty by moving it away rather than deleting it, so the old contents
	/// survive as a backup.
	/// </summary>
	public class MinecraftRepairInstallTask : BaseInstallTask
	{
		private static readonly string kFolderBackups = "Backups";
		private static readonly string kFolderInstalls = "Installs";

		public MinecraftRepairInstallTask(IInstallTask rootTask) : base(rootTask)
		{
		}

		public override object Run()
		{
			// The handler is attached inside Run, so the completion events are raised only for
			// runs that actually started.
			this.Completed += OnCompleted;
			this.Token.IsActive = true;

			Logger.Info("Repairing minecraft installation...");
			// Any failure building the DirectoryInfo from the configured path is swallowed, and a
			// null or missing folder is reported as CannotWrite.
			var installRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings).InstallRoot;
			DirectoryInfo mcInstallsFolder = null;
			try
			{
				mcInstallsFolder = new DirectoryInfo(installRoot);
			}
			catch {}

			if (mcInstallsFolder == null || !mcInstallsFolder.Exists)
			{
				throw new InstallTaskFailedException(new Exception(), InstallTaskErrorReason.CannotWrite, "Minecraft install directory not found");
			}

			try {
				// The backup goes to the install root's parent, under Backups/Installs. If
				// GetInstallsBackupFolder returns null, GenerateInstallBackupFolder throws, and
				// the catch below turns that into the AccessDenied failure.
				var installsBackup = GenerateInstallBackupFolder(GetInstallsBackupFolder(mcInstallsFolder.Parent));
				// Directory.Move fails while any file in the folder is locked, and that lands in
				// the same catch.
				Directory.Move(mcInstallsFolder.FullName, installsBackup);
			}
			catch (Exception ex) {
				Logger.Error($"Failed to remove Installs directory: ${ex.Message}");
				throw new InstallTaskFailedException(new Exception(), InstallTaskErrorReason.AccessDenied, "Failed to repair installation: Minecraft is currently running");
			}

			this.Token.IsActive = false;
			return null;
		}

		/// <summary>
		/// Creates Backups and then Installs under the given folder when they are missing. It
		/// returns null on any exception, including a null parent.
		/// </summary>
		static DirectoryInfo GetInstallsBackupFolder(DirectoryInfo moddingFolder)
		{
			try
			{
				var backupFolder = new DirectoryInfo(Path.Combine(moddingFolder.FullName, kFolderBackups));
				if (!backupFolder.Exists) 
					backupFolder.Create();
					
				
				var installsBackupFolder = new DirectoryInfo(Path.Combine(backupFolder.FullName, kFolderInstalls));
				if (!installsBackupFolder.Exists) 
					installsBackupFolder.Create();

				return installsBackupFolder;
			}
			catch {
				return null;
			}
		}

		static string GenerateInstallBackupFolder(DirectoryInfo installsBackups)
		{
			// The format is the four-digit year, month and day, then hour, minute and second with
			// no separator after the day. The folder name gets an "_Install" suffix, so backups
			// sort by time. Two runs in the same second would produce the same path.
			string timestamp = DateTime.Now.ToString("yyyy_MM_ddHHmmss");
			return Path.Combine(installsBackups.FullName, timestamp + "_Install");
		}

		/// <summary>
		/// Maps the base completion reason to one MinecraftPubSub event. Failed uses the exception
		/// message when there is one and takes its error reason from
		/// LaunchMinecraftTask.GetDefaultCompletedError.
		/// </summary>
		void OnCompleted(InstallTaskCompletedEventArgs args)
		{
			if (args.Reason == InstallTaskCompletionReason.Success)
			{
				MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, null, InstallTaskErrorReason.None, nameof(MinecraftRepairInstallTask), true));
			}

			if (args.Reason == InstallTaskCompletionReason.Failed)
			{
				var message = args.Exception != null ? args.Exception.Message : "Failed to repair Minecraft installation";
				this.Token.IsActive = false;

				MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this,
					new MinecraftInstanceTaskCompletedEventArgs(args.Reason, message, null, LaunchMinecraftTask.GetDefaultCompletedError(args), nameof(MinecraftRepairInstallTask), true));
			}

			if (args.Reason == InstallTaskCompletionReason.Cancelled)
			{
				this.Token.IsActive = false;
				MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, null, InstallTaskErrorReason.None));
			}
		}
	}

	public class MinecraftRepairVersionInstallTask : BaseInstallTask
	{
		/// <summary>
		/// The instance being repaired; its ProfileVersionPath decides which folder is deleted.
		/// </summary>
		private MinecraftGameInstance _minecraftInstance;
		/// <summary>
		/// Parsed from the mod loader's stored JSON. It stays null when there is no mod loader or
		/// no JSON, which skips library removal.
		/// </summary>
		private MinecraftVersionJson _versionJson;
		private AddonService.DataModels.Client.MinecraftModLoaderVersion _modLoader;

		public MinecraftRepairVersionInstallTask(IInstallTask rootTask, MinecraftGameInstance instance) : base(rootTask)
		{
			_minecraftInstance = instance;
			// Handing the instance this task's token lets the completion handler switch it off
			// through the instance.
			_minecraftInstance.InstallToken = this.Token;
		}

		public override object Run()
		{
			this.Completed += OnCompleted;
			this.Token.IsActive = true;

			_modLoader = _minecraftInstance.BaseModLoader;
			if (_modLoader != null && _modLoader.VersionJson != null)
			{
				// The stored JSON goes through FixBadCdnDomain before it is deserialized.
				string versionJson = _modLoader.VersionJson.FixBadCdnDomain();
				_versionJson = JsonConvert.DeserializeObject<MinecraftVersionJson>(versionJson);
			}
			// Removal must come before the install so the child task rebuilds the version from
			// scratch instead of reusing the files on disk.
			DoRemoveExistingVersion();
			DoMinecraftVersionInstall();
			this.Token.IsActive = false;
			return _minecraftInstance;
		}

		private void DoRemoveExistingVersion()
		{
			if (_modLoader != null && _versionJson != null)
			{
				DoRemoveLibs();
			}
			// The version folder is removed even when there is no mod loader, so a plain vanilla
			// profile is still rebuilt.
			DoRemoveVersionFolder();
		}

		private void DoRemoveLibs()
		{
			if (_versionJson == null || _versionJson.Libraries == null)
			{
				return;
			}
			// Only libraries that declare a Url are deleted.
			var libs = _versionJson.Libraries.Where(l => l.Url != null).ToArray();
			if (libs.Length == 0)
			{
				return;
			}
			StatusTitle = "Removing Libraries...";
			Progress = 0;
			// Each file path comes from a MavenPackageString built from the library's Maven name
			// with a jar extension. Missing files are skipped without error.
			foreach (var lib in libs.Select(lib => new MavenPackageString(lib.Name, null, "jar")))
			{
				Logger.Info($"Deleting lib: {lib.FullPath}");
				if (File.Exists(lib.FullPath))
				{
					File.Delete(lib.FullPath);
				}
			}
		}

		private void DoRemoveVersionFolder()
		{
			StatusTitle = "Removing Version folder...";

			var versionFolder = new DirectoryInfo(_minecraftInstance.ProfileVersionPath);

			// Uses the base DeleteFolder helper on the profile's version directory.
			this.DeleteFolder(versionFolder);
		}

		private void DoMinecraftVersionInstall()
		{
			try
			{
				// Install the base client
				var minecraftVersionInstall = new MinecraftVersionInstallTask(this, _minecraftInstance);
				// Runs synchronously as a child of this task. Any exception is rewrapped with
				// CannotVerifyMinecraftVersion, so the original reason reaches callers only as the
				// inner exception.
				minecraftVersionInstall.RunSynchronously();
			}
			catch (Exception ex)
			{
				throw new InstallTaskFailedException(ex, LaunchMinecraftTaskFailureReason.CannotVerifyMinecraftVersion, "Could not install Minecraft version.");
			}
		}

		/// <summary>
		/// Every branch passes the instance Guid as a string so listeners can tell which instance
		/// finished.
		/// </summary>
		private void OnCompleted(InstallTaskCompletedEventArgs args)
		{
			if (args.Reason == InstallTaskCompletionReason.Success)
			{
				MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, _minecraftInstance.Guid.ToString()));
			}

			if (args.Reason == InstallTaskCompletionReason.Failed)
			{
				var message = args.Exception != null ? args.Exception.Message : "Minecraft repair operation failed.";
				_minecraftInstance.InstallToken.IsActive = false;
				MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this,
					new MinecraftInstanceTaskCompletedEventArgs(args.Reason, message, _minecraftInstance.Guid.ToString()));
			}

			if (args.Reason == InstallTaskCompletionReason.Cancelled)
			{
				_minecraftInstance.InstallToken.IsActive = false;
				MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this,
					new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, _minecraftInstance.Guid.ToString()));
			}
		}
	}

	public class MinecraftSubmitCrashlogTask : BaseInstallTask
	{
		private readonly MinecraftGameInstance _instance;
		private readonly string _filename;
		private readonly string _reporter;
		private readonly string _message;
		private readonly Uri _uploadUri;
		private FileInfo _log;
		private FileInfo _payloadZip;

		/// <summary>
		/// The reportsStatus value is forwarded to the base class unchanged.
		/// </summary>
		public MinecraftSubmitCrashlogTask(IInstallTask root, MinecraftGameInstance instance, string filename, string reporter, string message, string uploadUrl,
			InstallTaskReportsStatusType reportsStatus = InstallTaskReportsStatusType.Default) : base(root, reportsStatus)
		{
			_instance = instance;
			_filename = filename;
			_reporter = reporter;
			_message = message ?? "";
			// Parsing happens at construction, so a malformed URL throws UriFormatException before
			// the task is queued.
			_uploadUri = new Uri(uploadUrl);
		}

		public override object Run()
		{
			if (_instance == null)
				throw new InstallTaskFailedException(String.Format("MinecraftSubmitCrashlogTask Failed: Instance '{0}' does not exist", _instance));

			// The steps are ordered: FetchLog sets _log for DoZip, and DoZip sets _payloadZip for
			// DoUpload.
			_log = FetchLog();
			DoZip();
			DoUpload();
			
			return null;
		}

		private FileInfo FetchLog()
		{
			// Matches the file name exactly against the instance's crash log collection and takes
			// the first match.
			var log = _instance.GetCrashlogCollection().Where(i => i.Name == _filename).FirstOrDefault();
			if (log == null || !log.Exists)
			{
				throw new InstallTaskFailedException("MinecraftSubmitCrashlogTask Failed: Log '" + _filename + "' does not exist");
			}
			return log;
		}

		private void DoZip()
		{
			// The zip goes to the shared temp path, named by Utility.UniqueNumber.
			_payloadZip = new FileInfo(Path.Combine(Dratavo.Radium.Utility.TempPath, Dratavo.Radium.Utility.UniqueNumber + ".zip"));

			try
			{
				using (ICSharpCode.SharpZipLib.Zip.ZipFile zipFile = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(_payloadZip.FullName))
				{
					zipFile.BeginUpdate();
					// The entry is named with the log's bare file name, so the archive holds just
					// that file without its directory path.
					zipFile.Add(_log.FullName, _log.Name);
					zipFile.CommitUpdate();
					zipFile.Close();
				}
			}
			catch (Exception ex)
			{
				throw new InstallTaskFailedException(ex, null, String.Format("MinecraftSubmitCrashlogTask Failed: Could not create temporary .zip at '{0}'", _payloadZip));
			}
		}

		private void DoUpload()
		{
			if (!_payloadZip.Exists)
			{
				throw new InstallTaskFailedException(String.Format("MinecraftSubmitCrashlogTask Failed: Could not find temporary .zip at '{0}'", _payloadZip));
			}

			var uploadConnection = System.Net.WebRequest.Create(_uploadUri) as System.Net.HttpWebRequest;
			// Timeout is in milliseconds, so 10 seconds. Setting Proxy to null sends the request
			// directly, without the default system proxy.
			uploadConnection.Timeout = 10000;
			uploadConnection.Proxy = null;
			uploadConnection.Method = "PUT";
			using (var requestStream = uploadConnection.GetRequestStream())
			{
				// The zip is copied in 8000-byte chunks. A 20000-byte file, for example, is
				// written as 8000, 8000 and 4000 bytes, and then Read returns 0.
				var byteBuffer = new Byte[8000];
				using (var fileStream = _payloadZip.OpenRead())
				{
					int byteCount = 0;
					while ((byteCount = fileStream.Read(byteBuffer, 0, byteBuffer.Length)) > 0)
					{
						requestStream.Write(byteBuffer, 0, byteCount);
					}
				}
			}
			try
			{
				// The response is requested only to make the upload finish and surface HTTP
				// errors. Only a WebException from this call is wrapped as a task failure.
				uploadConnection.GetResponse();
			}
			catch (System.Net.WebException ex)
			{
				throw new InstallTaskFailedException(ex, null, "MinecraftSubmitCrashlogTask: WebException when submitting to server: " + ex.Message);
			}
		}
	}

	public class MinecraftVersionInstallTask : BaseInstallTask
	{
		private readonly MinecraftGameInstance _instance;
		private readonly AddonService.DataModels.Client.MinecraftModLoaderVersion _modLoader;

		/// <summary>
		/// This overload sets the instance's GameVersion immediately at construction and uses the
		/// given mod loader. The two-argument overload keeps the instance's current BaseModLoader.
		/// </summary>
		public MinecraftVersionInstallTask(IInstallTask rootTask, MinecraftGameInstance instance, string minecraftVersionName, AddonService.DataModels.Client.MinecraftModLoaderVersion modLoader) : base(rootTask)
		{
			_instance = instance;
			_instance.GameVersion = minecraftVersionName;
			_modLoader = modLoader;
		}

		public MinecraftVersionInstallTask(IInstallTask rootTask, MinecraftGameInstance instance) : base(rootTask)
		{
			_instance = instance;
			_modLoader = _instance.BaseModLoader;
		}

		public override object Run()
		{
			// This replaces any token a parent gave the instance, such as the one
			// MinecraftRepairVersionInstallTask assigned in its constructor.
			_instance.InstallToken = this.Token;
			_instance.BaseModLoader = _modLoader;

			// When the original jar is gone but the version jar remains, the version jar is
			// deleted before the install child runs.
			if (_instance.IsJarInstallVersion && !File.Exists(_instance.MinecraftVersionJarOriginal) && File.Exists(_instance.MinecraftVersionJar))
			{
				// Lets clean up if they deleted the version json
				File.Delete(_instance.MinecraftVersionJar);
			}
			var minecraftInstall = new MinecraftInstallTask(this, _instance);
			RunChild(minecraftInstall);

			// The mod loader installer comes from ModLoaderDatabase and runs only after the base
			// Minecraft install child has finished.
			if (_instance.BaseModLoader != null)
			{
				var modLoaderDatabase = ModLoaderDatabase.Instance.GetInstaller(this, _instance.BaseModLoader, _instance);
				RunChild(modLoaderDatabase);
			}

			// Saving goes through Retry.Do with a two-second interval and a count of 3.
			Retry.Do(() => _instance.SaveToDisk(), TimeSpan.FromSeconds(2), "MinecraftVersionInstallTask.Run -> _instance.SaveToDisk", 3);

			SetStatus("Minecraft version check completed.", "Version check completed.");

			return _instance;
		}
	}

	public class ModpackInstallTask : HostedModpackInstallTask
	{
		/// <summary>
		/// Equal to the default message of AggregateException. getErrorMessage replaces a message
		/// equal to this with a generic one naming the addon ID.
		/// </summary>
		private static readonly string kOverwriteErrorString = "One or more errors occurred.";

		private readonly Addons.BaseAddon _addon;
		private MinecraftGameInstance _instance;
		private DirectoryInfo _installPath;
		private AddonService.DataModels.Client.AddonFile _file;
		private bool _ignoreAvailableSpace;
		private readonly InstallSource _installSource;

		/// <summary>
		/// A null or empty override leaves _profileNameOverride unset; otherwise it is stored after
		/// CleanFilename.
		/// </summary>
		public ModpackInstallTask(Addons.BaseAddon addon, int fileId, string profileNameOverride = null, bool ignoreAvailableSpace = false, InstallSource installSource = InstallSource.Unknown) : base(addon.ID, fileId)
		{
			_addon = addon;
			_addon.InstallToken = this.Token;
			_ignoreAvailableSpace = ignoreAvailableSpace;
			_installSource = installSource;
			if (profileNameOverride.IsNullOrEmpty()) return;
			_profileNameOverride = profileNameOverride.CleanFilename();
		}

		/// <summary>
		/// Must run before Run, because it sets _installPath, _file and _instance, which Run uses
		/// without null checks.
		/// </summary>
		public bool Initialize()
		{
			// Setup cancellation handler
			this.RootInstallTask.Completed += RootInstallTaskOnCompleted;

			_installPath = new DirectoryInfo(MinecraftGameInstance.GetNewInstanceInstallPath(addonName: _addon.Name));
			// TrimEnd drops a trailing separator so GetFileName returns the last folder name
			// instead of an empty string. For example, ".../Instances/My Pack/" gives "My Pack".
			// An override is also cut to its last segment.
			var profileName = Path.GetFileName(_profileNameOverride ?? _installPath.FullName.TrimEnd(Path.DirectorySeparatorChar));

			if (profileName.IsNullOrEmpty()) 
				throw new Exception("Profile name cannot be empty");

			profileName = profileName.Trim();

			if (!_installPath.Exists)
				_installPath.Create();

			Logger.Info("Creating new instance at: " + _installPath);
			try
			{
				// A file that is missing or marked unavailable becomes a failure carrying
				// UnableToRetrieveAddonFile.
				_file = GetAddOnfile();
				if (!_file.IsAvailable)
					throw new Exception("File in manifest is not available from the server");
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Cannot get AddonFile");
				throw new InstallTaskFailedException(exception: ex, errorToken: new ModpackInstallCompletedEventArgs(null, ModpackInstallCode.UnableToRetrieveAddonFile, null));
			}

			// Start Installation
			_instance = MinecraftGameInstance.CreateForModpack(_addon, profileName, _file, _installPath);
			_instance.InstallSource = _installSource;
			_instance.InstallToken = this.Token;

			return true;
		}

		/// <summary>
		/// Set to true, so this task runs exclusively.
		/// </summary>
		public override bool IsExclusive => true;

		public override object Run()
		{
			try
			{
				Logger.Info($"Starting modpack '{_addon.Name}' install.");

				var fileTask = _instance.CreateAddonInstallTask(this, _addon, _file.Id, _installPath);

				// The addon child's result is cast to AddonInstallCompletedEventArgs. Its
				// AddonInstance becomes the modpack the provider then installs from.
				var minecraftModpackInstallTask = (AddonInstallCompletedEventArgs)RunChild(fileTask);
				_instance.InstalledModpack = (MinecraftAddonInstance)minecraftModpackInstallTask.AddonInstance;

				var provider = ModpackInstallerProvider.GetProvider(this, _instance, _installPath, _instance.InstalledModpack, _file);

				RunChild(provider);

				// Blacklisted files are removed before Initialize, with isQuick false, scans the
				// instance.
				_instance.RemoveBlacklistedFiles();

				_instance.Initialize(isQuick: false);

				return new ModpackInstallCompletedEventArgs(_instance, ModpackInstallCode.Success, null);
			}
			catch (InstallTaskCancelledException)
			{
				throw;
			}
			catch (InstallTaskFailedException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new InstallTaskFailedException(ex, new ModpackInstallCompletedEventArgs(null, ModpackInstallCode.GeneralFailure, ex.Message));
			}
		}

		/// <summary>
		/// On Success with an instance, it marks the token complete, raises the event, checks for
		/// updates with forceUpdate and returns. A Success with no instance falls through to the
		/// cancellation log and status but skips cleanup, and neither later branch matches.
		/// </summary>
		private void RootInstallTaskOnCompleted(InstallTaskCompletedEventArgs args)
		{
			if (args.Reason == InstallTaskCompletionReason.Success)
			{
				Token.IsActive = false;
				Token.IsComplete = true;

				MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, installId: _instance?.Guid.ToString()));
				if (_addon != null && _instance != null)
				{
					_addon.ParentAddon.PrimaryCategory();

					_instance.CheckForUpdates(forceUpdate: true);

					return;
				}
			}
			
			Logger.Info("Cancelling modpack installation");
			StatusTitle = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CancellingInstall;

			// Cleanup resources if any were allocated
			if (_instance != null)
			{
				try
				{
					this.SetStatus("Deleting Files...", "Deleting Files...");
					// Removes the instance's whole install directory. A failure here is only
					// logged, so removing the instance from the database still happens.
					this.DeleteFolder(_instance.InstallDirectory, recursive: true, reportStatus: InstallTaskReportsStatusType.Always);
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "Failed to cleanup minecraft instance", _instance.InstallPath);
				}

				_instance.RemoveFromDatabase();
			}

			// Cancelled
			if (args.Reason == InstallTaskCompletionReason.Cancelled)
			{
				Token.IsActive = false;
				Token.IsComplete = true;

				MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, installId: _instance?.Guid.ToString()));
				return;
			}

			// Failed
			if (args.Reason == InstallTaskCompletionReason.Failed)
			{
				// The checks run in order, and the last match wins. A CannotFindChildAddon result
				// overrides an IOException or UnauthorizedAccessException mapping.
				Token.ErrorReason = InstallTaskErrorReason.Unknown;
				if (args.Exception is IOException)
					Token.ErrorReason = InstallTaskErrorReason.CannotWrite;
				if (args.Exception is UnauthorizedAccessException)
					Token.ErrorReason = InstallTaskErrorReason.PermissionDenied;

				var modpackEventArgs = args.Result as ModpackInstallCompletedEventArgs;
				if (modpackEventArgs?.ModpackInstallCode == ModpackInstallCode.CannotFindChildAddon)
					Token.ErrorReason = InstallTaskErrorReason.GenerateModpack_NoModsFound;

    			var errorMessage = getErrorMessage(args);

				Token.ErrorText = errorMessage;
				Token.CompletionResult = InstallTaskCompletionReason.Failed;
				Token.IsActive = false;
				Token.IsComplete = true;

				MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, errorMessage, _instance?.Guid.ToString(),
					Token.ErrorReason ?? InstallTaskErrorReason.Unknown));
				return;
			}
		}

		/// <summary>
		/// Message precedence: the inner exception of an InstallTaskFailedException, else the
		/// exception's own message. A ModpackInstallCompletedEventArgs result then overrides both,
		/// even with a null message. A null result, or one equal to kOverwriteErrorString, gives
		/// the generic text with the addon ID. Any exception while building the message returns the
		/// plain fallback.
		/// </summary>
		private String getErrorMessage(InstallTaskCompletedEventArgs args)
		{
			try
			{
				String result = null;

				var exception = args.Exception;
				var failedException = exception as InstallTaskFailedException;
				if (failedException != null && failedException.InnerException != null)
				{
					result = failedException.InnerException.Message;
				}
				else if (exception != null)
				{
					result = exception.Message;
				}

				var modpackResult = args.Result as ModpackInstallCompletedEventArgs;
				if (modpackResult != null)
				{
					result = modpackResult.InstallFailureMessage;
				}

				if (result != null && !result.Equals(kOverwriteErrorString))
				{
					return result;
				}
				else
				{
					return string.Format("Failed to install modpack {0}", _addon.ID);
				}
			}
			catch
			{
				return "Failed to install modpack";
			}
		}
	}

}
