/*
 * Installs the native launcher executable and relays its install token changes as launcher
 * progress events. Run validates the target folder and creates the configured directories. When a
 * minecraft.exe already exists under InstallRoot and passes validation, Run skips the download.
 * Otherwise it reads the Windows download link from the launcher metadata and fetches it,
 * extracting it first when the link names a zip. The constructor's PropertyChanged subscription
 * feeds TokenOnPropertyChanged, which maps each token property to a progress reason and publishes
 * it through MinecraftPubSub unless the token is already complete. Failures are thrown as
 * InstallTaskFailedException carrying an install code and a folder.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Dratavo.Radium.Common.Client;
using Dratavo.Common.Base;
using Dratavo.Common.Enumerations;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Client.Manifest;
using Dratavo.Logging;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft;
using Dratavo.Radium.Caches.Interfaces.Client;
using Dratavo.Radium.Caching.Interfaces.ApiClient;
using Dratavo.Radium.ClientLogging;
using Dratavo.Radium.ClientToken;
using Dratavo.Radium.Common;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.Helpers;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.InstallManagement.Zip;
using Dratavo.Radium.Interfaces;
using Dratavo.Radium.Interop;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.Events;
using Dratavo.Radium.Minecraft.Installers;
using Dratavo.Radium.Minecraft.InstallTasks;
using Dratavo.Radium.Minecraft.Models;
using Dratavo.Radium.Minecraft.Utility;
using Dratavo.Radium.Mods;
using Dratavo.Radium.Mods.Interfaces;
using Dratavo.Radium.Mods.Models;
using Dratavo.Radium.Mods.Requests;
using Dratavo.Radium.Mods.Response;
using Dratavo.Radium.Mods.Utilities.IO;
using Dratavo.Radium.Networking;
using Dratavo.FenlaLia.Localization;
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
	public class MinecraftLauncherInstallTask : BaseInstallTask
	{
		private string _installRoot;

		/// <summary>
		/// The PropertyChanged subscription made here drives every progress event published by
		/// RaiseInstallTokenUpdate.
		/// </summary>
		public MinecraftLauncherInstallTask(IInstallTask rootTask, string installRoot) : base(rootTask, InstallTaskReportsStatusType.NotSupported)
		{
			_installRoot = installRoot;
			Token.PropertyChanged += TokenOnPropertyChanged;
		}

		public override object Run()
		{
			Logger.Info("Beginning Minecraft Launcher install");
			Token.StatusTitle = "Installing Minecraft Launcher";

			// adjust the completed status
			Completed += args =>
			{
				// Success gets the complete text; every other reason, including cancellation, gets
				// the failed text.
				string status = args.Reason == InstallTaskCompletionReason.Success ? L.Minecraft_InstallTask_Step_MinecraftInstallComplete : L.Minecraft_InstallTask_Step_MinecraftInstallFailed;
				string statusMessage = args.Reason == InstallTaskCompletionReason.Success ? "Install complete!" : "Install failed!";
				SetStatus(status, statusMessage);
			};

			var settings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings);
			// A constructor-supplied root wins and a null one falls back to MinecraftRoot, yet the
			// binary path below always uses InstallRoot, whichever folder was validated.
			string folderToValidate = _installRoot ?? settings.MinecraftRoot;
			// Validation comes before AssureMinecraftDirectoriesCreated, so this method creates no
			// folders for a rejected location.
			var validityResult = MinecraftLauncherManager.IsValidLauncherFolder(folderToValidate);
			if (validityResult.Code != MinecraftLauncherFolderValidityCode.Valid)
			{
				MinecraftInstallCode installCode = ToMinecraftInstallCode(validityResult);

				var error = new MinecraftInstallCompleteEventArgs(folderToValidate, installCode, string.Format(L.Minecraft_ErrorText_InvalidInstalllocation, folderToValidate));
				throw new InstallTaskFailedException(new Exception("Invalid install location"), error);
			}
			AssureMinecraftDirectoriesCreated();

			string launcherBinary = GetLauncherBinary(settings);
			Logger.Info("Checking for existing installation", new { launcherBinary });

			SetStatus(L.Minecraft_InstallTask_Step_MinecraftValidateInstall, "Validating install...");
			// Only a file that exists and passes IsValidLauncher ends the task early; a present
			// but invalid binary leads to a new download to the same path.
			if (File.Exists(launcherBinary))
			{
				if (MinecraftLauncherManager.IsValidLauncher(launcherBinary))
				{
					Logger.Info($"Found at {launcherBinary}...skipping");
					return null;
				}
			}

			string launcherDownloadUrl = GetNativeLauncherUrl();
			Logger.Info($"Downloading launcher {launcherDownloadUrl}");

			SetStatus(L.Minecraft_InstallTask_Step_DownloadingLauncher, "Downloading Launcher...");
			RetrieveNativeLauncher(launcherBinary, launcherDownloadUrl);

			return null;
		}

		private MinecraftInstallCode ToMinecraftInstallCode(MinecraftLauncherFolderValidityResult valid)
		{
			switch (valid.Code)
			{
				case MinecraftLauncherFolderValidityCode.InvalidOneDrive:
					return MinecraftInstallCode.InvalidOneDrive;
				case MinecraftLauncherFolderValidityCode.LowDiskSpace:
					return MinecraftInstallCode.LowDiskSpace;
				// Any validity code other than InvalidOneDrive and LowDiskSpace maps to
				// InvalidLocationError.
				default:
					return MinecraftInstallCode.InvalidLocationError;
			}
		}

		/// <summary>
		///Create the Minecraft directories, if we have permission to do so
		/// </summary>
		private void AssureMinecraftDirectoriesCreated()
		{
			var settings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings);
			try
			{
				Logger.Info("MinecraftRoot: " + settings.MinecraftRoot);
				Logger.Info("InstanceRoot: " + settings.InstanceRoot);
				Logger.Info("InstallRoot: " + settings.InstallRoot);
				Logger.Info("VersionRoot: " + settings.VersionRoot);
				Logger.Info("DownloadRoot: " + settings.DownloadRoot);
				// CreateDirectory does nothing for a folder that already exists. The folders are
				// made in order, so a failure partway leaves the earlier ones in place.
				Directory.CreateDirectory(settings.MinecraftRoot);
				Directory.CreateDirectory(settings.InstallRoot);
				Directory.CreateDirectory(settings.InstanceRoot);
				Directory.CreateDirectory(settings.VersionRoot);
				Directory.CreateDirectory(settings.DownloadRoot);
			}
			catch (UnauthorizedAccessException exception)
			{
				// Permission failures get AccessDenied; the general catch below turns every other
				// error into DirectoryCreationError. Both report InstallRoot as the folder.
				var errorInfo = new MinecraftInstallCompleteEventArgs(settings.InstallRoot, MinecraftInstallCode.AccessDenied, "Access violation when attempting to create Minecraft directories");
				throw new InstallTaskFailedException(exception, errorInfo);
			}
			catch (Exception exception)
			{
				var errorInfo = new MinecraftInstallCompleteEventArgs(settings.InstallRoot, MinecraftInstallCode.DirectoryCreationError, "Could not create Minecraft directories");
				throw new InstallTaskFailedException(exception, errorInfo);
			}
		}

		private static string GetLauncherBinary(MinecraftSettings settings)
		{
			string executableName = "minecraft.exe";
			return Path.Combine(settings.InstallRoot, executableName);
		}

		private void RetrieveNativeLauncher(string launcherBinary, string launcherDownloadUrl)
		{
			// YAY SPECIAL CASE! If the filename ends in .zip, then that means it needs to be downloaded and then extracted!
			if (launcherDownloadUrl.EndsWith(".zip"))
			{
				DownloadZippedNativeLauncher(launcherBinary, launcherDownloadUrl);
			}
			else
			{
				// The EndsWith check is case-sensitive, so a link ending in .ZIP is saved straight
				// to the binary path.
				Download(new Uri(launcherDownloadUrl), launcherBinary);
			}
		}

		private void DownloadZippedNativeLauncher(string launcherBinary, string launcherDownloadUrl)
		{
			// The archive is saved beside the binary as minecraft.exe.zip. A leftover copy is
			// deleted first, and Refresh updates the cached Exists state before the download.
			var launcherZip = new FileInfo(launcherBinary + ".zip");
			if (launcherZip.Exists)
			{
				launcherZip.Delete();
				launcherZip.Refresh();
			}

			Download(new Uri(launcherDownloadUrl), launcherZip.FullName);

			try
			{
				Logger.Info($"Extracting {launcherZip.Name}");
				// Contents go into the folder holding launcherBinary; any extraction error becomes
				// ZipExtractError.
				ZipUtils.ExtractZipWithExecutables(launcherZip, new DirectoryInfo(Path.GetDirectoryName(launcherBinary)));
			}
			catch (Exception exception)
			{
				var errorInfo = new MinecraftInstallCompleteEventArgs(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstallRoot), MinecraftInstallCode.ZipExtractError, "Could not extract launcher file");
				throw new InstallTaskFailedException(exception, errorInfo);
			}

			try
			{
				// Removing the archive is best effort: a failure is only logged and the install
				// still completes.
				launcherZip.Delete();
			}
			catch (Exception exception)
			{
				Logger.Warn($"Failed cleanup {launcherZip.Name}", exception);
			}
		}

		private void TokenOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Property names not listed here publish nothing.
			switch (e.PropertyName)
			{
				case nameof(Token.StatusTitle):
					RaiseInstallTokenUpdate(InstallTaskProgressReason.TitleUpdated);
					break;
				case nameof(Token.StatusMessage):
					RaiseInstallTokenUpdate(InstallTaskProgressReason.StatusUpdated);
					break;
				case nameof(Token.IsActive):
					RaiseInstallTokenUpdate(InstallTaskProgressReason.IsActiveChanged);
					break;
				case nameof(Token.Progress):
					RaiseInstallTokenUpdate(InstallTaskProgressReason.ProgressChanged);
					break;
				case nameof(Token.IsCancellationRequested):
					RaiseInstallTokenUpdate(InstallTaskProgressReason.Cancelling);
					break;
				case nameof(Token.IsComplete):
					RaiseInstallTokenUpdate(InstallTaskProgressReason.Complete);
					break;
			}
		}

		private void RaiseInstallTokenUpdate(InstallTaskProgressReason reason)
		{
			// check that it is complete / we are completing
			if (reason != InstallTaskProgressReason.Complete && Token.IsComplete)
			{
				// Once IsComplete is set, later title, status, progress or cancellation changes
				// are dropped, so Complete is the only reason still published.
				return;
			}

			MinecraftPubSub.RaiseMinecraftLauncherInstallProgressChanged(this, new MinecraftLauncherInstallProgressEventArgs(reason, Token));
		}

		private static string GetNativeLauncherUrl()
		{
			try
			{
				using (var wc = new WebClientWithTimeout(10))
				{
					const string kLauncherMetaUrl = "https://launchermeta.mojang.com/mc/launcher.json";

					string launcherMetaTxt = wc.DownloadString(kLauncherMetaUrl);
					var launcherMeta = JObject.Parse(launcherMetaTxt);

					// Reads the applink value under the windows key. Network or parse errors, or a
					// missing windows key, surface as LauncherMetadataError.
					return (string)launcherMeta["windows"]["applink"];
				}
			}
			catch (Exception exception)
			{
				var errorInfo = new MinecraftInstallCompleteEventArgs(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstallRoot), MinecraftInstallCode.LauncherMetadataError, "Could not get launcher url from server");
				throw new InstallTaskFailedException(exception, errorInfo);
			}
		}
	}
}
