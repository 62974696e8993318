/*
 * Installs the Minecraft launcher as a single install task. OnRunAsync validates the target
 * folder, creates the Minecraft directories from settings, and returns early if the launcher
 * binary already exists. Otherwise it walks an ordered list of download URLs and takes the first
 * that works; each URL is handled by its suffix as a zip, a tar.gz or a plain binary. Failures are
 * raised as InstallTaskFailedException carrying a MinecraftInstallCode for the completion event.
 * Changes to the install token are republished through MinecraftPubSub as launcher install
 * progress until the token is complete.
 */
using Dratavo.Domain;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Settings;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft.Events;
using Dratavo.Logging;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.InstallManagement;
using Dratavo.Server.Communication.Networking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Logging;
using Dratavo.Domain.IO;
using System.IO;
using Dratavo.Compression.Zip;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Radium.InstallManagement;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Projects.Operation;
using Newtonsoft.Json;
using FenlaLia.Contract.Minecraft;
using Dratavo.Common.Retry.Strategy;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.Games.Minecraft.DesktopService.Extensions;
using Dratavo.Common.Extensions;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Common.Extensions;
using System.Collections.Generic;
using Dratavo.Games.Minecraft.Models;
using System.IO;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Common.IO;
using Dratavo.Radium.InstallManagement;
using Dratavo.Domain.Minecraft.Launcher;
namespace Dratavo.Games.Minecraft.InstallTasks
{
    public class MinecraftLauncherInstallTask : BaseInstallTask
    {
        /// <summary>
        /// Takes only the per-run arguments; the constructor's service parameters are not part of
        /// this signature.
        /// </summary>
        public delegate MinecraftLauncherInstallTask Factory(IInstallTask rootTask, string installRoot, string operationId);
        private readonly string _installRoot;
        private readonly IMinecraftLauncherService _minecraftLauncherService;
        private readonly IMinecraftLauncherDownloadUrlResolver _minecraftLauncherDownloadUrlResolver;
        private readonly IFileDownloadService _fileDownloadService;
        private readonly ISettingsRepository _settingsRepository;
        /// <summary>
        /// Timeout given to WebClientWithTimeout when fetching the launcher metadata JSON; 0x3c is
        /// 60 seconds.
        /// </summary>
        private const int MinecraftLauncherMetadataDownloadTimeoutSeconds = 0x3c;

        public MinecraftLauncherInstallTask(IMinecraftLauncherService minecraftLauncherService, IMinecraftLauncherDownloadUrlResolver minecraftLauncherDownloadUrlResolver, IFileDownloadService fileDownloadService, ISettingsRepository settingsRepository, IInstallTask rootTask, string installRoot, string operationId) 
            : base(rootTask, operationId, default(ProgressReportType))
        {
            _installRoot = installRoot;
            _minecraftLauncherService = minecraftLauncherService;
            _minecraftLauncherDownloadUrlResolver = minecraftLauncherDownloadUrlResolver;
            _fileDownloadService = fileDownloadService;
            _settingsRepository = settingsRepository;
            
            // Subscribed for the task's lifetime so that relevant token property changes are
            // forwarded through TokenOnPropertyChanged.
            Token.PropertyChanged += TokenOnPropertyChanged;
        }

        protected override async Task<object> OnRunAsync()
        {
            Logger.Info("Beginning Minecraft Launcher install");

            Token.StatusTitle = "Installing Minecraft Launcher";

            // Settings are read here for the fallback root and the launcher path;
            // AssureMinecraftDirectoriesCreated reads them again on its own.
            var minecraftSettings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings, null);

            // An explicit install root wins, and a null one falls back to the configured
            // MinecraftRoot; only this root is validated.
            var installRoot = _installRoot ?? minecraftSettings.MinecraftRoot;
            var validity = _minecraftLauncherService.IsValidLauncherFolder(installRoot);
            if (validity.Code != MinecraftLauncherFolderValidityCode.Valid)
            {
                // InvalidOneDrive and LowDiskSpace keep their own codes; every other invalid
                // result becomes InvalidLocationError.
                var code = ToMinecraftInstallCode(validity);

                var failedArgs = new MinecraftInstallCompleteEventArgs(installRoot, code, FenlaLia.Localization.Dratavo_Radium_Localization_L.Minecraft_ErrorText_InvalidInstalllocation.FormatWith(installRoot));
                throw new InstallTaskFailedException(new Exception("Invalid install location"), failedArgs);
            }

            AssureMinecraftDirectoriesCreated();
            // The binary path comes from the settings' InstallRoot, not from installRoot above, so
            // the two can differ when an explicit root was given.
            var launcherBinary = GetLauncherBinary(minecraftSettings);
            
            Logger.Info("Checking for existing installation", new { launcherBinary });
            SetStatus(FenlaLia.Localization.Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_MinecraftValidateInstall, "Validating install...");
            // An existing file counts as installed without checking its contents, and the task
            // then completes with a null result.
            var exists = File.Exists(launcherBinary);
            if (exists)
            {
                Logger.Info($"Found at {launcherBinary}...skipping");
                return null;
            }

            SetStatus(FenlaLia.Localization.Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_DownloadingLauncher, "Downloading Launcher...");
            await DownloadLauncherAsync(launcherBinary, installRoot);
            return null;
        }

        /// <summary>
        /// Any reason other than Successful, including app shutdown, shows the failed status text.
        /// </summary>
        protected override Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            var message = args.Reason == OperationCompletionReason.Successful
                ? FenlaLia.Localization.Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_MinecraftInstallComplete
                : FenlaLia.Localization.Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_MinecraftInstallFailed;

            var status = args.Reason == OperationCompletionReason.Successful
                ? "Install complete!"
                : "Install failed!";

            SetStatus(message, status);

            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Tries each URL in order and returns on the first success. A disk-full error ends the
        /// attempt at once with NotEnoughSpaceOnTheDisk. Any other error is logged and the next URL
        /// is tried. When all URLs fail, the last exception is wrapped with LauncherDownloadError;
        /// for example, if URLs A and B both time out, B's timeout becomes the inner exception.
        /// </summary>
        private async Task DownloadLauncherAsync(string targetPath, string minecraftRoot)
        {
            var urls = GetLauncherDownloadUrls();

            Exception lastException = null;
            foreach (var launcherDownloadUrl in urls)
            {
                Logger.Info("Downloading launcher " + launcherDownloadUrl);
                try
                {
                    await RetrieveNativeLauncherAsync(targetPath, launcherDownloadUrl);
                    return; // Stop if download works
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed downloading launcher from " + launcherDownloadUrl);
                    if (global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(ex))
                    {
                        // If disk is full, stop trying additional download locations, we don't have the space.
                        var failedDiskFull = new MinecraftInstallCompleteEventArgs(minecraftRoot, MinecraftInstallCode.NotEnoughSpaceOnTheDisk, ex.Message);
                        throw new InstallTaskFailedException(ex, failedDiskFull);
                    }

                    lastException = ex;
                }
            }

            // minecraftRoot here is the validated root passed from OnRunAsync, reported as the
            // event's location.
            var failed = new MinecraftInstallCompleteEventArgs(minecraftRoot, MinecraftInstallCode.LauncherDownloadError, FenlaLia.Localization.Dratavo_Radium_Localization_L.Minecraft_ErrorText_InvalidInstalllocation.FormatWith(minecraftRoot));
            throw new InstallTaskFailedException(lastException, failed);
        }
        
        private MinecraftInstallCode ToMinecraftInstallCode(MinecraftLauncherFolderValidityResult valid)
        {
            switch (valid.Code)
            {
                case MinecraftLauncherFolderValidityCode.InvalidOneDrive: return MinecraftInstallCode.InvalidOneDrive;
                case MinecraftLauncherFolderValidityCode.LowDiskSpace: return MinecraftInstallCode.LowDiskSpace;
                default: return MinecraftInstallCode.InvalidLocationError;
            }
        }

        /// <summary>
        /// Directory.CreateDirectory does nothing for a folder that already exists, so on an
        /// existing install this only logs the five roots.
        /// </summary>
        private void AssureMinecraftDirectoriesCreated()
        {
            var minecraftSettings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings, null);
            try
            {
                Logger.Info("MinecraftRoot: " + minecraftSettings.MinecraftRoot);
                Logger.Info("InstanceRoot: " + minecraftSettings.InstanceRoot);
                Logger.Info("InstallRoot: " + minecraftSettings.InstallRoot);
                Logger.Info("VersionRoot: " + minecraftSettings.VersionRoot);
                Logger.Info("DownloadRoot: " + minecraftSettings.DownloadRoot);

                Directory.CreateDirectory(minecraftSettings.MinecraftRoot);
                Directory.CreateDirectory(minecraftSettings.InstallRoot);
                Directory.CreateDirectory(minecraftSettings.InstanceRoot);
                Directory.CreateDirectory(minecraftSettings.VersionRoot);
                Directory.CreateDirectory(minecraftSettings.DownloadRoot);
            }
            catch (UnauthorizedAccessException ex)
            {
                // This handler is caught before the general one, so permission errors report
                // AccessDenied rather than GeneralFailure; both handlers report InstallRoot as the
                // location.
                var fieldException = new MinecraftInstallCompleteEventArgs(minecraftSettings.InstallRoot, MinecraftInstallCode.AccessDenied, "Access violation when attempting to create Minecraft directories");
                throw new InstallTaskFailedException(ex, fieldException);
            }
            catch (Exception ex)
            {
                // Disk-full errors get NotEnoughSpaceOnTheDisk; anything else becomes
                // GeneralFailure.
                var code = global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(ex) ? MinecraftInstallCode.NotEnoughSpaceOnTheDisk : MinecraftInstallCode.GeneralFailure;
                var fieldException = new MinecraftInstallCompleteEventArgs(minecraftSettings.InstallRoot, code, "Could not create Minecraft directories");
                throw new InstallTaskFailedException(ex, fieldException);
            }
        }

        /// <summary>
        /// Builds the fixed path InstallRoot/minecraft-launcher; for example, a root of
        /// /opt/mc/install gives /opt/mc/install/minecraft-launcher.
        /// </summary>
        private static string GetLauncherBinary(MinecraftSettings settings)
        {
            var executableName = "minecraft-launcher";
            return Path.Combine(settings.InstallRoot, executableName);
        }

        /// <summary>
        /// Chooses the handler by the URL's ending, compared case-sensitively. A .zip URL is
        /// extracted beside the binary. A .tar.gz URL is unpacked in a temp folder and the binary
        /// is copied out. Any other URL is downloaded straight to the binary path, so a URL with a
        /// query string after .zip takes the direct download branch.
        /// </summary>
        private async Task RetrieveNativeLauncherAsync(string launcherBinary, string launcherDownloadUrl)
        {
            if (launcherDownloadUrl.EndsWith(".zip"))
            {
                await DownloadZippedNativeLauncherAsync(launcherBinary, launcherDownloadUrl);
            }
            else if (launcherDownloadUrl.EndsWith(".tar.gz"))
            {
                await DownloadTarNativeLauncherAsync(launcherBinary, launcherDownloadUrl);
            }
            else
            {
                await _fileDownloadService.DownloadAsync(new Uri(launcherDownloadUrl), launcherBinary, OperationContext);
            }
        }

		/// <summary>
		/// Works in a fresh, randomly named temp folder: downloads the archive there, extracts it
		/// with ExtractTarWithExecutables, and copies minecraft-launcher/minecraft-launcher from it
		/// to the binary path.
		/// </summary>
		private async Task DownloadTarNativeLauncherAsync(string launcherBinary, string launcherDownloadUrl)
		{
            var tempFolder = new DirectoryInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            tempFolder.EnsureExists();

            var localZipFile = new FileInfo(Path.Combine(tempFolder.FullName, "launcher.tar.gz"));
			if (localZipFile.Exists)
			{
				localZipFile.Delete();
				localZipFile.Refresh();
			}

            try
            {
                // A download failure is not wrapped here; it reaches DownloadLauncherAsync, which
                // moves on to the next URL.
                await _fileDownloadService.DownloadAsync(new Uri(launcherDownloadUrl), localZipFile.FullName, OperationContext);

                try
                {
                    Logger.Info($"Extracting {localZipFile.Name}");
                    ZipUtils.ExtractTarWithExecutables(localZipFile, tempFolder);
                    // File.Copy without overwrite throws if the target exists; OnRunAsync only
                    // gets here when the target is absent. Extraction and copy failures both
                    // report ZipExtractError.
                    File.Copy(Path.Combine(tempFolder.FullName, "minecraft-launcher", "minecraft-launcher"), launcherBinary);
                }
                catch (Exception ex)
                {
                    var fieldException = new MinecraftInstallCompleteEventArgs(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstallRoot, null), MinecraftInstallCode.ZipExtractError, "Could not extract launcher file");
                    throw new InstallTaskFailedException(ex, fieldException);
                }
            }
            finally
            {
                try
                {
                    // The recursive delete runs on both success and failure. Its errors are only
                    // logged, so they don't replace the task's own result or exception.
                    tempFolder.Delete(true);
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Failed cleanup {tempFolder.FullName}", ex);
                }
            }
		}

		/// <summary>
		/// Downloads to the binary path plus .zip, for example minecraft-launcher.zip in
		/// InstallRoot, after removing any leftover archive. It then extracts into the binary's
		/// folder and deletes the archive.
		/// </summary>
		private async Task DownloadZippedNativeLauncherAsync(string launcherBinary, string launcherDownloadUrl)
        {
            var localZipFile = new FileInfo(launcherBinary + ".zip");
            if (localZipFile.Exists)
            {
                localZipFile.Delete();
                localZipFile.Refresh();
            }

            // Not wrapped, so a failed download lets DownloadLauncherAsync try the next URL.
            await _fileDownloadService.DownloadAsync(new Uri(launcherDownloadUrl), localZipFile.FullName, OperationContext);

            try
            {
                Logger.Info($"Extracting {localZipFile.Name}");
                // Extraction uses the folder that holds the binary path.
                ZipUtils.ExtractZipWithExecutables(localZipFile, new DirectoryInfo(Path.GetDirectoryName(launcherBinary)));
            }
            catch (Exception ex)
            {
                var fieldException = new MinecraftInstallCompleteEventArgs(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstallRoot, null), MinecraftInstallCode.ZipExtractError, "Could not extract launcher file");
                throw new InstallTaskFailedException(ex, fieldException);
            }

            try
            {
                // By this point extraction has succeeded, so a cleanup failure is only logged.
                localZipFile.Delete();
            }
            catch (Exception ex)
            {
                Logger.Warn($"Failed cleanup {localZipFile.Name}", ex);
            }
		}

		/// <summary>
		/// Maps each watched token property to its progress reason, with IsComplete mapping to
		/// Completed; other property names are ignored.
		/// </summary>
		private void TokenOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Token.StatusTitle):
                    RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenStatusTitle);
                    break;

                case nameof(Token.StatusMessage):
                    RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenStatusText);
                    break;

                case nameof(Token.IsActive):
                    RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenIsActive);
                    break;

                case nameof(Token.Progress):
                    RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenProgress);
                    break;

                case nameof(Token.IsCancellationRequested):
                    RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenIsCancellationRequested);
                    break;

                case nameof(Token.IsComplete):
                    RaiseInstallTokenUpdate(InstallTaskProgressReason.Completed);
                    break;
            }
        }
        
        private void RaiseInstallTokenUpdate(InstallTaskProgressReason reason)
        {
            // Once the token is complete, only the Completed update is published, so status
            // changes after completion don't reach listeners.
            if (reason != InstallTaskProgressReason.Completed && Token.IsComplete)
            {
                return;
            }

            MinecraftPubSub.RaiseMinecraftLauncherInstallProgressChanged(this, new MinecraftLauncherInstallProgressEventArgs(reason, Token));
        }

        /// <summary>
        /// Gets the URLs to try, in order, for downloading the Minecraft launcher.
        /// </summary>
        /// <returns>The urls.</returns>
        private IEnumerable<string> GetLauncherDownloadUrls()
        {
            // A launcher override in settings that resolves to any URLs replaces the whole list.
            var minecraftLauncherOverride = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.LauncherOverride, null);
            var directOverrides = _minecraftLauncherDownloadUrlResolver.ResolveFromLauncherOverride(minecraftLauncherOverride);
            if (directOverrides.Any())
            {
                return directOverrides;
            }
            
            var priority = new List<string>();
            try
            {
                // The URL from the metadata JSON comes first. If fetching or parsing it throws,
                // the resolver's default URL takes its place, so the returned list holds one
                // primary entry, and the CDN fallback is added after it when non-empty. For
                // example, a metadata timeout with a CDN URL present gives [Resolve(), CDN].
                // UserAgent is null when AppProperties is null.
                using (var c = new WebClientWithTimeout(MinecraftLauncherMetadataDownloadTimeoutSeconds, _settingsRepository.AppProperties?.UserAgent))
                {
                    var preferredString = c.DownloadString("https://launchermeta.mojang.com/mc/launcher.json");
                    priority.Add(_minecraftLauncherDownloadUrlResolver.ResolveFromMojangJson(preferredString));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed getting launcher url from server.");
                priority.Add(_minecraftLauncherDownloadUrlResolver.Resolve());
            }
            
            var cdnUrl = _minecraftLauncherDownloadUrlResolver.ResolveCDNFallback();
            if(string.IsNullOrEmpty(cdnUrl) == false)
            {
                priority.Add(cdnUrl);
            }

            return priority;
        }
    }
}
