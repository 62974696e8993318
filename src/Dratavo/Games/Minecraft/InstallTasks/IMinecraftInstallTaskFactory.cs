/*
 * Declares the factory that builds the install, launch, repair, delete, backup-trim, clone, import
 * and modpack tasks, plus the modpack installer provider. Most creators take a parent or root
 * IInstallTask so the new task joins an existing task tree. The delete, modpack install, modpack
 * update, import and duplicate creators take none. Optional parameters default to values such as
 * ModpackInstallOptions.None, deleteBackups true and InstallSource.Default, so a caller passes
 * only what differs.
 */
using System.Collections.Generic;
using System.IO;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Games;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Radium.Addons;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Games.Minecraft.InstallTasks {
    public interface IMinecraftInstallTaskFactory {
        /// <summary>
        /// ModpackInstallerProvider.GetProvider calls this with the pack's install directory as
        /// source and its local source directory as backupDirectory. Both excludedFiles and
        /// replaceExistingWorlds default to null, and a null replaceExistingWorlds is a third state
        /// distinct from true and false.
        /// </summary>
        ModpackInstallerProvider CreateMinecraftModpackInstallerProvider(IInstallTask installTask,
                                                                          DirectoryInfo source,
                                                                          AddonInstance addonInstance,
                                                                          MinecraftGameInstance instance,
                                                                          DirectoryInfo backupDirectory,
                                                                          ModpackInstallOptions options = ModpackInstallOptions.None,
                                                                          bool allowModloaderlessInstalls = false,
                                                                          IReadOnlyList<string> excludedFiles = null,
                                                                          bool? replaceExistingWorlds = null);

        /// <summary>
        /// Like the launcher and clone creators, this returns only the IInstallTask interface; the
        /// other task creators return concrete task types.
        /// </summary>
        IInstallTask CreateMinecraftInstallTask(IInstallTask installTask, MinecraftGameInstance instance);
        
        /// <summary>
        /// Works from an install root path and an operation id given as strings rather than from a
        /// game instance.
        /// </summary>
        IInstallTask CreateMinecraftLauncherInstallTask(IInstallTask rootTask, string installRoot, string operationId);

        /// <summary>
        /// The clone request model and the source install path describe what is copied; the parent
        /// task is required.
        /// </summary>
        IInstallTask CreateCloneModpackTask(
            IInstallTask parentInstallTask,
            CloneModpackRequestModel args,
            string sourceInstallPath);

        /// <summary>
        /// Only the parent, profile name, game version name, loader version, image path and group
        /// id are required. addonProjectId defaults to 0 and projectsVersionsToInstall to null, and
        /// enableOptionsOverride stays true unless false is passed.
        /// </summary>
        ProfileInstallTask CreateProfileInstallTask(
            IInstallTask parentInstallTask,
            string requestedProfileName,
            string minecraftVersionName,
            MinecraftModLoaderVersion modLoaderVersion,
            string profileImagePath,
            string groupId,
            bool enableOptionsOverride = true,
            int addonProjectId = 0,
            ProgressReportType reportsStatus = ProgressReportType.None,
            ProjectVersion[] projectsVersionsToInstall = null,
            InstallSource installSource = InstallSource.Default);

        /// <summary>
        /// deleteBackups is true unless the caller passes false, and operationId may be left null.
        /// </summary>
        DeleteProfileInstallTask CreateDeleteProfileInstallTask(
            MinecraftGameInstance instance,
            bool deleteBackups = true,
            string operationId = null);

        /// <summary>
        /// Requires the root task and instancesToKeep; the instance may be left null, which is the
        /// default.
        /// </summary>
        TrimBackupsInstallTask CreateTrimBackupsInstallTask(
            IInstallTask root,
            int instancesToKeep,
            MinecraftGameInstance instance = null,
            ProgressReportType reportsStatus = ProgressReportType.None);

        /// <summary>
        /// A modpack install of the project's file, as the operation retry (Dratavo.TechService) starts it again.
        /// </summary>
        ModpackInstallTask CreateModpackInstallTask(
            Project project,
            int fileId,
            string profileNameOverride = null,
            bool ignoreAvailableSpace = false,
            InstallSource installSource = InstallSource.Default,
            string installPath = null,
            string operationId = null);
    
        /// <summary>
        /// Takes the launch command together with a specific instance; the vanilla launch creator
        /// below takes the command without an instance.
        /// </summary>
        LaunchMinecraftTask CreateLaunchMinecraftTask(IInstallTask rootTask, MinecraftGameInstance minecraftInstance, LaunchModpackCommand launchModpackCommand);

        /// <summary>
        /// Updates the instance's modpack to the file in place; backupInstance keeps a backup first.
        /// </summary>
        ModpackUpdateInstallTask CreateModpackUpdateInstallTask(MinecraftGameInstance minecraftInstance, int fileID, bool backupInstance);

        /// <summary>
        /// Works from a file name and a deleteSource flag, with no parent task. skipOverrides
        /// defaults to false.
        /// </summary>
        MinecraftInstanceImportInstallTask CreateMinecraftInstanceImportInstallTask(string fileName, bool deleteSource, bool skipOverrides = false);

        /// <summary>
        /// Takes only the root task and the launch command, with no game instance.
        /// </summary>
        LaunchVanillaMinecraftTask CreateLaunchVanillaMinecraftTask(IInstallTask rootTask, LaunchModpackCommand launchModpackCommand);

        /// <summary>
        /// terminateRunningProcesses defaults to false, so the caller must pass true for that
        /// behaviour.
        /// </summary>
        MinecraftRepairInstallTask CreateMinecraftRepairInstallTask(IInstallTask rootTask, bool terminateRunningProcesses = false);

        /// <summary>
        /// Copies the instance's folder into a new sibling instance named name.
        /// </summary>
        DuplicateProfileInstallTask CreateDuplicateProfileInstallTask(MinecraftGameInstance instance, string name);
}
}
