/*
 * Checks, at the start of a modpack update, that the requested file of the installed modpack can
 * be fetched from the project repository, and logs the file's id, name and download URL. The
 * lookup lives in FetchTargetFile so that InstallModpackAddonInstallTask can repeat it. OnRunAsync
 * returns null, not the file.
 */
using System;
using System.Threading.Tasks;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.InstallTasks;

namespace Dratavo.Games.Minecraft.InstallTasks.McUpdate {
  public class GetAddonFileInstallTask : BaseModpackInstallTask {
    private readonly IProjectRepository _projectRepository;
    private readonly MinecraftGameInstance _instance;
    private readonly int _fileId;

    public GetAddonFileInstallTask(IInstallTask parentTask, IProjectRepository projectRepository, MinecraftGameInstance instance,
      int fileId) : base(parentTask) {
      this._projectRepository = projectRepository;
      this._instance = instance;
      this._fileId = fileId;
    }

    protected override Task<object> OnRunAsync() {
      Logger.Info("Starting modpack '" + _instance.InstalledModpack.Name + "' update.");
      SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_GetModpackFromService, "Getting modpack...");
      var projectFile = FetchTargetFile(_projectRepository, _instance, _fileId);

      Logger.Info("Installing file - FileId: " + projectFile.Id.ToString() + ", FileName: " +
                  projectFile.FileName + ", DownloadURL: " + projectFile.DownloadUrl);
      return Task.FromResult<object>(null);
    }

    /// <summary>
    /// Looks the file up under the installed modpack's ModID. It throws when the repository returns
    /// null, which fails the task instead of letting it continue without a file.
    /// </summary>
    internal static ProjectFile FetchTargetFile(IProjectRepository projectRepository, MinecraftGameInstance instance, int fileId) {
      var targetId = instance.InstalledModpack.ModID;
      var targetFile = projectRepository.GetAddonFileById(targetId, fileId);
      if (targetFile == null) {
        throw new Exception($"ModpackInstallTask - Unable to get file: AddonId: {targetId}, FileID: {fileId}");
      }

      return targetFile;
    }
  }
}
