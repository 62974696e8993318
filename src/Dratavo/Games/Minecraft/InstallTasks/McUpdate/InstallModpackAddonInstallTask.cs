/*
 * Installs the new modpack file over the instance's install directory. It first deletes an
 * overrides folder named by a manifest.json already present in that directory. It then fetches the
 * target file through GetAddonFileInstallTask.FetchTargetFile and runs the instance's addon
 * install task for the modpack itself as a child task.
 */
using System.IO;
using System.Threading.Tasks;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;

namespace Dratavo.Games.Minecraft.InstallTasks.McUpdate {
  public class InstallModpackAddonInstallTask : BaseModpackInstallTask {
    private readonly IProjectRepository _projectRepository;
    private readonly MinecraftGameInstance _instance;
    private readonly int _fileId;

    public InstallModpackAddonInstallTask(IInstallTask parentTask, IProjectRepository projectRepository,
      MinecraftGameInstance instance, int fileId) : base(parentTask) {
      this._projectRepository = projectRepository;
      this._instance = instance;
      this._fileId = fileId;
    }

    protected override async Task<object> OnRunAsync() {
      await DeleteStagedOverridesAsync();

      var projectFile = GetAddonFileInstallTask.FetchTargetFile(_projectRepository, _instance, _fileId);

      var addon = _instance.InstalledModpack;

      var task = _instance.CreateAddonInstallTask(this, new ProjectAdapter(addon), projectFile,
        _instance.InstallDirectory, false);
      await RunChildAsync(task);
      return null;
    }

    /// <summary>
    /// Each early return leaves the folder alone: when there is no manifest.json, when the
    /// manifest's Overrides is empty or whitespace, or when the manifest fails to load, which is
    /// only logged.
    /// </summary>
    private async Task DeleteStagedOverridesAsync() {
      var manifestPath = Path.Combine(_instance.InstallDirectory.FullName, "manifest.json");
      if (!File.Exists(manifestPath)) {
        return;
      }

      DirectoryInfo overridesDir;
      try {
        var manifest = Manifest.LoadJson<MinecraftModpackManifest>(File.ReadAllText(manifestPath));
        if (string.IsNullOrWhiteSpace(manifest?.Overrides)) {
          return;
        }

        overridesDir = manifest.GetOverridesDirectory(_instance.InstallDirectory);
      }
      catch (System.Exception e) {
        Logger.Warn(e, "Could not read the overrides folder from the extracted manifest, leaving it.");
        return;
      }

      // The folder is deleted only if it exists, so a run with nothing left over deletes nothing.
      if (overridesDir.Exists) {
        Logger.Info($"Deleting overrides left by an unfinished update: {overridesDir.FullName}");
        await DeleteFolderAsync(overridesDir, null, false, false);
      }
    }
  }
}
