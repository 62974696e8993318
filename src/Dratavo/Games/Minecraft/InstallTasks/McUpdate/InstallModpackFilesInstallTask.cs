/*
 * Runs the modpack installer for an update, after first reconciling the projects already installed
 * from the old pack version with the new manifest. The provider is built once, and its manifest
 * resources drive ApplyNewVersionToInstalledMods, which adjusts enabled states and uninstalls
 * dropped projects. Only after that is the provider run as a child task to lay down the new files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Domain.Projects;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Games.Minecraft.DesktopService.Models;

namespace Dratavo.Games.Minecraft.InstallTasks.McUpdate {
  public class InstallModpackFilesInstallTask : BaseModpackInstallTask {
    private readonly MinecraftGameInstance _instance;

    private readonly McUpdateInstalledPackProjects _installedPack;

    private readonly IConcreteProjectEnabler _projectEnabler;
    private readonly bool _replaceExistingWorlds;

    public InstallModpackFilesInstallTask(IInstallTask parentTask, MinecraftGameInstance instance,
      McUpdateInstalledPackProjects installedPack, IConcreteProjectEnabler projectEnabler, bool replaceExistingWorlds) : base(parentTask) {
      this._instance = instance;
      this._installedPack = installedPack;
      this._projectEnabler = projectEnabler;
      this._replaceExistingWorlds = replaceExistingWorlds;

      Token.RollupProgress = true;
    }

    protected override async Task<object> OnRunAsync() {
      var provider = ModpackInstallerProvider.GetProvider(this, _instance, _instance.InstallDirectory, null,
        _instance.InstalledModpack, ModpackInstallOptions.Update, replaceExistingWorlds: _replaceExistingWorlds);

      var newResources = provider.GetManifestResources();
      // A null resource list skips reconciliation, but the provider still runs.
      if (newResources != null) {
        ApplyNewVersionToInstalledMods(newResources);
      }

      await RunChildAsync(provider);
      return null;
    }

    // Brings the enabled state of the installed pack projects in line with the new pack version and removes the
    // projects that no longer belong to it.
    private void ApplyNewVersionToInstalledMods(IEnumerable<ManifestResource> newResources) {
      var installedProjectIds = _installedPack.InstalledProjectIds;
      // With no recorded project ids, nothing is compared, enabled or removed.
      if (installedProjectIds == null) {
        return;
      }

      var newPackModByProjectId = new Dictionary<int, PackModState>();
      // The map is keyed by ProjectID, so a project listed twice in the manifest keeps its last
      // entry.
      foreach (var resource in newResources) {
        newPackModByProjectId[resource.ProjectID] = PackModState.From(resource);
      }

      var oldPackModByProjectId = new Dictionary<int, PackModState>();
      foreach (var packFile in _installedPack.InstalledPackFiles) {
        oldPackModByProjectId[packFile.ProjectId] = new PackModState(packFile.FileId, packFile.IsEnabled);
      }

      var readProjectIds = new HashSet<int>(installedProjectIds);
      // Only mods whose ModID is among the pack's recorded project ids take part, so mods outside
      // that set are never toggled or removed here.
      var installedMods = _instance.InstalledMods.Where(mod => mod != null && readProjectIds.Contains(mod.ModID)).ToArray();
      var installedModStates = installedMods.Select(mod => new InstalledModState(mod.ModID, mod.InstalledFile?.Id,
        mod.GetIsEnabled())).ToArray();

      var projectIdsToRemove = new HashSet<int>(ModpackUpdateModDiff.GetProjectIdsToRemove(oldPackModByProjectId,
        newPackModByProjectId, installedModStates));

      foreach (var change in ModpackUpdateModDiff.GetStateChanges(oldPackModByProjectId, newPackModByProjectId, installedModStates)) {
        var mod = installedMods.First(m => m.ModID == change.ProjectId);
        try {
          // A failure is logged and the loop moves on, so one project that cannot be toggled does
          // not stop the others or the update.
          _projectEnabler.ChangeProjectActiveState(mod, change.IsEnabled, _instance.Guid.ToString(), _instance.ModsDirectory?.FullName);
          Logger.Info($"Set project {change.ProjectId} enabled={change.IsEnabled} to match the new version.");
        }
        catch (Exception e) {
          Logger.Warn(e, $"Could not set project {change.ProjectId} enabled={change.IsEnabled}, leaving it as it is.");
        }
      }

      // A project chosen for removal is kept only when it is still in the new pack and its
      // CategorySection is a world. For example, a world project present in both versions stays,
      // while a non-world project in the remove set is uninstalled either way.
      foreach (var mod in installedMods.Where(mod => projectIdsToRemove.Contains(mod.ModID)
                                                     && (!newPackModByProjectId.ContainsKey(mod.ModID)
                                                         || !ExistingWorlds.IsWorld(mod.CategorySection)))) {
        mod.Uninstall(false);
      }
    }
  }
}
