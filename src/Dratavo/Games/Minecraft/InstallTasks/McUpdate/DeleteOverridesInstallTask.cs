/*
 * Removes a modpack instance's override files during an update, deleting either the recorded paths
 * resolved under the instance's install path or, when none are recorded, its configs and scripts
 * folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.FenlaLia.Localization;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Domain.Operation;

namespace Dratavo.Games.Minecraft.InstallTasks.McUpdate {
  public class DeleteOverridesInstallTask : BaseModpackInstallTask {
    private readonly MinecraftGameInstance _instance;

    public DeleteOverridesInstallTask(IInstallTask parentTask, MinecraftGameInstance instance) : base(parentTask) {
      this._instance = instance;
    }

    protected override async Task<object> OnRunAsync() {
      SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_DeletingOverrides, "Deleting overrides...");
      var overrides = _instance.ModpackOverrides;
      // With a recorded override list only those files are deleted; without one, the whole configs
      // and scripts directories are removed instead.
      if (overrides != null) {
        // Each recorded path is joined to InstallPath, so an entry such as "config/a.cfg" becomes
        // InstallPath/config/a.cfg.
        var deleteFiles = overrides.Select(p => new FileInfo(Path.Combine(_instance.InstallPath, p))).ToArray();
        // An empty but non-null list still takes this branch, so nothing is deleted and the
        // configs and scripts folders stay.
        await DeleteFilesAsync(deleteFiles, null, null, reportsStatus: ProgressReportType.Always);
      }
      else {
        SetStatus("Removing configs...", "Removing configs...");
        // The two folders are deleted one after the other, each awaited before the next status is
        // set.
        await DeleteFolderAsync(_instance.ConfigsDirectory);

        SetStatus("Removing scripts...", "Removing scripts...");
        await DeleteFolderAsync(_instance.ScriptsDirectory);
      }

      return null;
    }
  }
}
