/*
 * Repairs a Minecraft launcher installation by moving the configured install directory into a
 * timestamped backup folder beside it, reinstalling the launcher, and copying two launcher
 * credential files back from that backup. OnRunAsync runs these steps in order: it resolves the
 * install root from settings, checks for running game processes, backs up, reinstalls, restores
 * credentials and refreshes the instance service. OnCompletedAsync then publishes a completion
 * event through MinecraftPubSub for the outcome. Token.IsActive is set at the start of a run and
 * cleared at its end, or on error or cancellation.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Common.IO;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Games.Minecraft.Launcher;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;

namespace Dratavo.Games.Minecraft.InstallTasks
{
    public class MinecraftRepairInstallTask : BaseInstallTask
    {
        /// <summary>
        /// Delegate factory so a container can supply the services while callers pass only the root
        /// task and the kill flag.
        /// </summary>
        public delegate MinecraftRepairInstallTask Factory(IInstallTask rootTask, bool terminateRunningProcesses = false);

        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;
        private readonly IMinecraftLauncherService _minecraftLauncherService;
        private readonly IMinecraftInstanceService _minecraftInstanceService;
        /// <summary>
        /// When true, running Minecraft processes are killed before the repair; when false, any
        /// running process fails the task instead.
        /// </summary>
        private readonly bool _terminateRunningProcesses;

        /// <summary>
        /// Backups are placed under the parent of the install directory, in Backups then Installs.
        /// </summary>
        private static readonly string kFolderBackups = "Backups";
        private static readonly string kFolderInstalls = "Installs";

        public MinecraftRepairInstallTask(ILogger logger,
            IFileSystemService fileService,
            IMinecraftLauncherService minecraftLauncherService,
            IMinecraftInstanceService minecraftInstanceService,
            IInstallTask rootTask,
            bool terminateRunningProcesses = false)
            : base(rootTask)
        {
            _logger = logger;
            _fileSystemService = fileService;
            _minecraftLauncherService = minecraftLauncherService;
            _minecraftInstanceService = minecraftInstanceService;
            _terminateRunningProcesses = terminateRunningProcesses;
        }

        protected override async Task<object> OnRunAsync()
        {
            Token.IsActive = true;

            Logger.Info("Repairing minecraft installation...");

            // target path to install
            var minecraftSettings = ElectronSettingsManager.Instance.GetSetting<MinecraftSettings>(s => s.MinecraftSettings);
            string installDirPath = minecraftSettings.InstallRoot;

            DirectoryInfo installDir = null;
            // DirectoryInfo's constructor throws on a null or malformed path; swallowing that
            // leaves installDir null, so the check below reports it as a missing directory.
            try
            {
                installDir = new DirectoryInfo(installDirPath);
            }
            catch
            {
             // swallow error
            }

            if (installDir == null || !installDir.Exists)
            {
                throw new InstallTaskFailedException(new Exception(), OperationErrorReason.IOException, "Minecraft install directory not found");
            }

            // Processes are checked before anything is moved, so a refusal here leaves the install
            // directory untouched.
            DoCheckRunningProcesses();

            // After this move the install root no longer holds the old files; backupPath is where
            // they now live.
            string backupPath = await BackupLauncherFilesAsync(installDir);

            await _minecraftLauncherService.InstallLauncherAsync(true, null);


            // Runs after the reinstall so the copied credential files land in the install root
            // that the reinstall just produced.
            RestoreLauncherCredentialFiles(backupPath, installDirPath);

            _minecraftInstanceService.Refresh();

            Token.IsActive = false;

            // Because the method is async, the task's result is this completed Task wrapped as an
            // object, not null itself.
            return Task.FromResult<object>(null);
        }

        protected override Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            if (args.Reason == OperationCompletionReason.Successful)
            {
                MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, null, null, OperationErrorReason.NoError, nameof(MinecraftRepairInstallTask)));
            }
            if (args.Reason == OperationCompletionReason.Error)
            {
                // Falls back to a fixed message when the completion carries no exception.
                var message = args.Exception != null ? args.Exception.Message : "Failed to repair Minecraft installation";
                Token.IsActive = false;
                MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, message, null, null, LaunchMinecraftTask.GetDefaultCompletedError(args),  nameof(MinecraftRepairInstallTask)));
            }
            if (args.Reason == OperationCompletionReason.Cancelled)
            {
                Token.IsActive = false;
                // Unlike the other two branches, this event is built without the task name
                // argument.
                MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, null, null, OperationErrorReason.NoError));
            }
            return Task.CompletedTask;
        }

        private void DoCheckRunningProcesses()
        {
            if (_terminateRunningProcesses)
            {
                LauncherHelper.KillAllRunningProcesses();
            }
            else if (LauncherHelper.AreProcessesRunning())
            {
                throw new InstallTaskFailedException(new Exception(), OperationErrorReason.MinecraftErrorGameProcessAlreadyRunning, "Can't repair installation while Minecraft processes are running");
            }
        }


        /// <summary>
        /// Creates Backups and then Installs under the given folder as needed; any failure returns
        /// null, which makes GenerateInstallBackupFolder throw when it reads FullName, and
        /// BackupLauncherFilesAsync turns that into a failed task.
        /// </summary>
        private static DirectoryInfo GetInstallsBackupFolder(DirectoryInfo moddingFolder)
        {
            try
            {
                var backupFolderPath = Path.Combine(moddingFolder.FullName, kFolderBackups);
                var backupFolder = new DirectoryInfo(backupFolderPath);
                if (!backupFolder.Exists)
                {
                    backupFolder.Create();
                }

                var installsBackupFolderPath = Path.Combine(backupFolder.FullName, kFolderInstalls);
                var installsBackupFolder = new DirectoryInfo(installsBackupFolderPath);
                if (!installsBackupFolder.Exists)
                {
                    installsBackupFolder.Create();
                }

                return installsBackupFolder;
            }
            catch
            {
            }
            return null;
        }

        private string GenerateInstallBackupFolder(DirectoryInfo installsBackups)
        {
            // Local time to the second, with underscores after the year and the month only, so the
            // day runs straight into hours, minutes and seconds; two repairs within the same
            // second would produce the same path.
            var date = DateTime.Now.ToString("yyyy_MM_ddHHmmss");
            // The backup folder name is that timestamp followed by _Install.
            return Path.Combine(installsBackups.FullName, $"{date}_Install");
        }

        private async Task<string> BackupLauncherFilesAsync(DirectoryInfo installDir)
        {
            try
            {
                // move all install directories to a "FolderBackups\FolderInstalls" folder
                var installsBackup = GetInstallsBackupFolder(installDir.Parent);
                var backupPath = GenerateInstallBackupFolder(installsBackup);

                // The whole install directory is moved, not copied; the two numbers are retry
                // settings handed to the file service.
                await _fileSystemService.MoveDirectoryWithRetriesAsync(installDir.FullName, backupPath, 5, 500);
                return backupPath;
            }
            catch (Exception e)
            {
                Logger.Error("Failed to remove Installs directory: " + e.Message);
                // Permission-related errors are reported as FileAccessDenied; every other failure
                // in the backup step is reported as IOException.
                var errorReason = FileErrorHelper.IsPermissionRelated(e) ? OperationErrorReason.FileAccessDenied : OperationErrorReason.IOException;
                throw new InstallTaskFailedException(new Exception(), errorReason, "Failed to repair installation: " + e.Message);
            }
        }

        /// <summary>
        /// Both launcher_accounts.json and launcher_msa_credentials.bin must be present in the
        /// backup; if either is missing, neither is copied.
        /// </summary>
        private void RestoreLauncherCredentialFiles(string backupPath, string targetPath)
        {
            // If the backup folder is not found, the restore is skipped silently, without logging.
            if (!_fileSystemService.FolderExists(backupPath))
            {
                return;
            }

            var oldLauncherAccounts = Path.Combine(backupPath, "launcher_accounts.json");
            if (!_fileSystemService.FileExists(oldLauncherAccounts))
            {
                _logger.Info("Launcher accounts file was not found in backup folder. Aborting credentials restore");
                return;
            }
            var oldLauncherMSACredentials = Path.Combine(backupPath, "launcher_msa_credentials.bin");
            if (!_fileSystemService.FileExists(oldLauncherMSACredentials))
            {
                _logger.Info("Launcher MSA credentials file was not found in backup folder. Aborting credentials restore");
                return;
            }

            try
            {
                // Copy relevant files
                _fileSystemService.CopyFileToFolder(oldLauncherAccounts, targetPath, true);
                _fileSystemService.CopyFileToFolder(oldLauncherMSACredentials, targetPath, true);
            }
            catch (Exception e)
            {
                // Copy failures are logged but not rethrown, so the repair still completes without
                // the restored credentials, and the first file may already have been copied when
                // the second one fails.
                _logger.Error(e, "Failed copying launcher credential files.");
            }
        }
    }
}
