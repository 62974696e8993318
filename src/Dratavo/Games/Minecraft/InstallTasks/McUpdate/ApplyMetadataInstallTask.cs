/*
 * Records a finished modpack update on the instance. It switches the instance to the new file id,
 * copies that file's date, stamps the install time in UTC and writes the instance to disk.
 */
using System;
using System.Threading.Tasks;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.InstallTasks;

namespace Dratavo.Games.Minecraft.InstallTasks.McUpdate {
  public class ApplyMetadataInstallTask : BaseModpackInstallTask {
    private readonly MinecraftGameInstance _instance;
    private readonly int _fileId;

    public ApplyMetadataInstallTask(IInstallTask parentTask, MinecraftGameInstance instance, int fileId) : base(
      parentTask) {
      this._instance = instance;
      this._fileId = fileId;
    }

    protected override Task<object> OnRunAsync() {
      // RaisesLagunaEvents stays off while the three changes below are made, and is turned back on
      // before SaveToDisk.
      _instance.RaisesLagunaEvents = false;
      _instance.ChangeModpackFileId(_fileId);
      _instance.ChangeFileDate(_instance.InstalledModpack.InstalledFile.FileDate);
      _instance.InstallDate = DateTime.UtcNow;
      _instance.RaisesLagunaEvents = true;
      _instance.SaveToDisk();
      return Task.FromResult<object>(null);
    }
  }
}
