/*
 * Before an update, reads what the currently installed modpack version contains. It asks the
 * modpack installer, in Update mode, for its manifest resources. It returns a
 * McUpdateInstalledPackProjects listing each pack file's project, file and enabled state, plus the
 * mod IDs of the instance's installed mods.
 */
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Operation;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.InstallTasks;
using System;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Games.Minecraft.DesktopService.Models;

namespace Dratavo.Games.Minecraft.InstallTasks.McUpdate
{
    public class ReadInstalledPackProjectsInstallTask : BaseModpackInstallTask
    {
        private readonly MinecraftGameInstance _instance;

        public ReadInstalledPackProjectsInstallTask(IInstallTask parentTask, MinecraftGameInstance instance)
            : base(parentTask)
        {
            _instance = instance;
        }

        protected override async Task<object> OnRunAsync()
        {
            var manifestResources = ModpackInstallerProvider.GetProvider(this, _instance, _instance.InstallDirectory, null, _instance.InstalledModpack, ModpackInstallOptions.Update).GetManifestResources();

            var installedPack = new McUpdateInstalledPackProjects();

            // With no manifest, the mods folder is deleted and an empty result is returned, so
            // nothing from the old version is carried forward as known.
            if (manifestResources == null)
            {
                Logger.Warn("No manifest found for the installed version, clearing the mods folder.");

                SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CleanupMods, "Cleaning up mods...");

                await DeleteFolderAsync(_instance.ModsDirectory, null, false, null, ProgressReportType.NoNumericProgress);

                return installedPack;
            }

            // One entry per manifest resource; PackModState decides whether that entry counts as
            // enabled.
            installedPack.InstalledPackFiles = manifestResources
                .Select(resource => new McUpdateInstalledPackProjects.PackFile
                {
                    ProjectId = resource.ProjectID,
                    FileId = resource.FileID,
                    IsEnabled = PackModState.From(resource).IsEnabled
                })
                .ToArray();

            // Null entries in InstalledMods are skipped rather than failing the read.
            installedPack.InstalledProjectIds = _instance.InstalledMods
                .Where(mod => mod != null)
                .Select(mod => mod.ModID)
                .ToArray();

            return installedPack;
        }
    }
}
