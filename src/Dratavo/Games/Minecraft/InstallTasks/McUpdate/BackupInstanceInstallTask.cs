/*
 * Copies a Minecraft instance's install folder into the backup root before an update, then prunes
 * older backups. When backups are turned off for the update, it does nothing. The copy goes to a
 * new folder named from the instance name and the current Unix seconds. A failed copy is removed
 * and its error is rethrown, while failures during that cleanup or during pruning are only logged,
 * so they never hide the copy result or stop the update.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.FenlaLia.Localization;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Domain.Operation;

namespace Dratavo.Games.Minecraft.InstallTasks.McUpdate {
  public class BackupInstanceInstallTask : BaseModpackInstallTask {
    private const int kDefaultBackupsPerInstance = 2;

    private readonly IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;
    private readonly MinecraftGameInstance _instance;

    /// <summary>
    /// When this is false, OnRunAsync returns at once without copying or pruning.
    /// </summary>
    private readonly bool _backupInstance;

    public BackupInstanceInstallTask(IInstallTask parentTask,
      IMinecraftInstallTaskFactory minecraftInstallTaskFactory, MinecraftGameInstance instance, bool backupInstance) : base(
      parentTask) {
      this._minecraftInstallTaskFactory = minecraftInstallTaskFactory;
      this._instance = instance;
      this._backupInstance = backupInstance;
    }

    protected override async Task<object> OnRunAsync() {
      if (!_backupInstance) {
        Logger.Info("Backup was turned off for this update, updating in place without a copy.");
        return null;
      }

      var backupRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.BackupRoot);
      if (!Directory.Exists(backupRoot)) {
        Directory.CreateDirectory(backupRoot);
      }

      var folderName = FileUtility.GetSafeFilename(_instance.Name);
      // The seconds suffix keeps successive backups apart: an instance named "Pack" copied at Unix
      // time 1000 goes to "Pack_1000".
      var folderLocation = Path.Combine(backupRoot, $"{folderName}_{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}");
      var target = new DirectoryInfo(folderLocation);
      Logger.Info($"Copying instance to backups: {_instance.InstallDirectory.FullName} -> {target.FullName}");
      StatusTitle = $"{Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_BackupMask.FormatWith(_instance.Name)}";
      SetStatus($"{Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_BackupMask.FormatWith(_instance.Name)}",
        "Backing up modpack...");
      try {
        await CopyFolderAsync(_instance.InstallDirectory, target, reportsStatus: ProgressReportType.Always);
      }
      catch {
        // A failed or cancelled copy leaves an incomplete folder behind; remove it before rethrowing.
        await DiscardPartialBackupAsync(target);
        throw;
      }

      await TrimBackupsAsync();

      return null;
    }

    /// <summary>
    /// Refreshes before checking Exists because the DirectoryInfo was built before the copy could
    /// create the folder. Any error here is logged and swallowed, so the caller's rethrow still
    /// carries the original copy exception.
    /// </summary>
    private async Task DiscardPartialBackupAsync(DirectoryInfo target) {
      try {
        target.Refresh();
        if (!target.Exists) {
          return;
        }

        Logger.Info($"Backup did not finish, removing the partial copy at {target.FullName}.");
        StatusTitle = Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CancellingInstall;
        SetStatus(Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingBackupFolder,
          Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingBackupFolder);

        await DeleteFolderAsync(target, null, true, null, ProgressReportType.Always, true);
      }
      catch (Exception e) {
        Logger.Warn(e, $"Failed to remove the partial backup at {target.FullName}.");
      }
    }

    private async Task TrimBackupsAsync() {
      // A missing setting, or a value of zero or below, falls back to 2 backups per instance; for
      // example, a setting of 0 keeps 2.
      var backupsPerInstance = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ProfileBackups) ?? kDefaultBackupsPerInstance;
      if (backupsPerInstance <= 0) {
        backupsPerInstance = kDefaultBackupsPerInstance;
      }

      try {
        // A failure here is logged rather than thrown because the copy has already succeeded and
        // the update can go on.
        await _minecraftInstallTaskFactory.CreateTrimBackupsInstallTask(this, backupsPerInstance, _instance)
          .RunImmediatelyAsync();
      }
      catch (System.Exception e) {
        Logger.Warn(e, "Failed to trim backups after the copy. Backups will not be trimmed this time.");
      }
    }
  }
}
