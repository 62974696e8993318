/*
 * Builds Minecraft install tasks, launch tasks and the modpack installer provider by passing each
 * Create call's arguments to one of fourteen delegates given to the constructor, so the factory
 * keeps no per-call state. Each Create method is a single call on its matching delegate, with the
 * arguments in the same order. CreateModpackInstallTask is the only one that changes an input,
 * wrapping the Project in a ProjectAdapter. The static Instance is kept apart from construction:
 * the constructor never assigns it, so readers see a factory only after SetInstance has stored
 * one.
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


namespace Dratavo.Games.Minecraft.InstallTasks
{
    /// <summary>
    /// Creates the install tasks through their container factories and exposes itself statically
    /// for callers that have no container access.
    /// </summary>
    internal class MinecraftInstallTaskFactory : IMinecraftInstallTaskFactory
    {
        /// <summary>
        /// One slot shared by the whole process. SetInstance overwrites it with whatever it
        /// receives, null included, so the last call wins and there is no locking around it.
        /// </summary>
        private static MinecraftInstallTaskFactory _instance;
        /// <summary>
        /// The delegate fields are set once in the constructor and are never null-checked. A null
        /// delegate therefore fails only at the first Create call that uses it, with a
        /// NullReferenceException on Invoke.
        /// </summary>
        private readonly MinecraftModpackInstallerProvider.Factory _minecraftModpackInstallerProviderFactory;
        private readonly MinecraftInstallTask.Factory _minecraftInstallTaskFactory;
        private readonly MinecraftLauncherInstallTask.Factory _minecraftLauncherInstallTaskFactory;
        private readonly CloneModpackTask.Factory _cloneModpackTaskFactory;
        private readonly ProfileInstallTask.Factory _profileInstallTaskFactory;
        private readonly DeleteProfileInstallTask.Factory _deleteProfileInstallTaskFactory;
        private readonly TrimBackupsInstallTask.Factory _trimBackupsInstallTask;
        private readonly ModpackInstallTask.Factory _modpackInstallTaskFactory;
        private readonly LaunchMinecraftTask.Factory _launchMinecraftTaskFactory;
        private readonly ModpackUpdateInstallTask.Factory _modpackUpdateInstallTaskFactory;
        private readonly MinecraftInstanceImportInstallTask.Factory _minecraftInstanceImportInstallTaskFactory;
        private readonly LaunchVanillaMinecraftTask.Factory _launchVanillaMinecraftTaskFactory;
        private readonly MinecraftRepairInstallTask.Factory _minecraftRepairInstallTaskFactory;
        private readonly DuplicateProfileInstallTask.Factory _duplicateProfileInstallTaskFactory;

        /// <summary>
        /// Null until the container activates the factory through SetInstance.
        /// </summary>
        public static MinecraftInstallTaskFactory Instance => _instance;

        /// <summary>
        /// Only stores the delegates. It starts no work and does not publish itself to Instance, so
        /// SetInstance has to be called separately.
        /// </summary>
        public MinecraftInstallTaskFactory (
            MinecraftModpackInstallerProvider.Factory minecraftModpackInstallerProviderFactory,
            MinecraftInstallTask.Factory minecraftInstallTaskFactory,
            MinecraftLauncherInstallTask.Factory minecraftLauncherInstallTaskFactory,
            CloneModpackTask.Factory cloneModpackTaskFactory, 
            ProfileInstallTask.Factory profileInstallTaskFactory, 
            DeleteProfileInstallTask.Factory deleteProfileInstallTaskFactory,
            TrimBackupsInstallTask.Factory trimBackupsInstallTask,
            ModpackInstallTask.Factory modpackInstallTaskFactory,
            LaunchMinecraftTask.Factory launchMinecraftTaskFactory,
            ModpackUpdateInstallTask.Factory modpackUpdateInstallTaskFactory,
            MinecraftInstanceImportInstallTask.Factory minecraftInstanceImportInstallTaskFactory,
            LaunchVanillaMinecraftTask.Factory launchVanillaMinecraftTaskFactory,
            MinecraftRepairInstallTask.Factory minecraftRepairInstallTaskFactory,
            DuplicateProfileInstallTask.Factory duplicateProfileInstallTaskFactory)
        {
            _minecraftModpackInstallerProviderFactory = minecraftModpackInstallerProviderFactory;
            _minecraftInstallTaskFactory = minecraftInstallTaskFactory;
            _minecraftLauncherInstallTaskFactory = minecraftLauncherInstallTaskFactory;
            _cloneModpackTaskFactory = cloneModpackTaskFactory;
            _profileInstallTaskFactory = profileInstallTaskFactory;
            _deleteProfileInstallTaskFactory = deleteProfileInstallTaskFactory;
            _trimBackupsInstallTask = trimBackupsInstallTask;
            _modpackInstallTaskFactory = modpackInstallTaskFactory;
            _launchMinecraftTaskFactory = launchMinecraftTaskFactory;
            _modpackUpdateInstallTaskFactory = modpackUpdateInstallTaskFactory;
            _minecraftInstanceImportInstallTaskFactory = minecraftInstanceImportInstallTaskFactory;
            _launchVanillaMinecraftTaskFactory = launchVanillaMinecraftTaskFactory;
            _minecraftRepairInstallTaskFactory = minecraftRepairInstallTaskFactory;
            _duplicateProfileInstallTaskFactory = duplicateProfileInstallTaskFactory;
        }

        /// <summary>
        /// No check is made for an already stored factory. A second call replaces the first one for
        /// every later reader of Instance.
        /// </summary>
        public static void SetInstance(MinecraftInstallTaskFactory minecraftInstallTaskFactory)
        {
            _instance = minecraftInstallTaskFactory;
        }

        public ModpackInstallerProvider CreateMinecraftModpackInstallerProvider(
            IInstallTask installTask,
            DirectoryInfo source,
            AddonInstance addonInstance,
            MinecraftGameInstance instance,
            DirectoryInfo backupDirectory,
            ModpackInstallOptions options = ModpackInstallOptions.None,
            bool allowModloaderlessInstalls = false,
            IReadOnlyList<string> excludedFiles = null,
            bool? replaceExistingWorlds = null)
        {
            // Optional arguments keep their caller-side defaults and are forwarded as they are. A
            // null excludedFiles is not turned into an empty list, and a null
            // replaceExistingWorlds stays as the third "unset" state rather than false.
            return _minecraftModpackInstallerProviderFactory.Invoke(installTask, source, addonInstance, instance, backupDirectory, options, allowModloaderlessInstalls, excludedFiles, replaceExistingWorlds);
        }

        public IInstallTask CreateMinecraftInstallTask(IInstallTask installTask, MinecraftGameInstance instance)
        {
            return _minecraftInstallTaskFactory.Invoke(installTask, instance);
        }

        /// <summary>
        /// A null installRoot is passed through. The launcher task then falls back to the
        /// configured MinecraftRoot, and operationId goes to its base task.
        /// </summary>
        public IInstallTask CreateMinecraftLauncherInstallTask(IInstallTask rootTask, string installRoot, string operationId)
        {
            return _minecraftLauncherInstallTaskFactory.Invoke(rootTask, installRoot, operationId);
        }

        public IInstallTask CreateCloneModpackTask(IInstallTask parentInstallTask, CloneModpackRequestModel args, string sourceInstallPath)
        {
            return _cloneModpackTaskFactory.Invoke(parentInstallTask, args, sourceInstallPath);
        }

        public ProfileInstallTask CreateProfileInstallTask(IInstallTask parentInstallTask, string requestedProfileName, string minecraftVersionName,
            MinecraftModLoaderVersion modLoaderVersion, string profileImagePath, string groupId, bool enableOptionsOverride = true,
            int addonProjectId = 0, ProgressReportType reportsStatus = ProgressReportType.None, ProjectVersion[] projectsVersionsToInstall = null,
            InstallSource installSource = InstallSource.Default)
        {
            // Arguments are positional and must follow the delegate's order. requestedProfileName,
            // minecraftVersionName, profileImagePath and groupId are all strings, so swapping two
            // of them still compiles but hands the wrong values to the task. Defaults forwarded
            // when omitted: options override true, addonProjectId 0, reportsStatus None, no
            // project versions, InstallSource.Default.
            return _profileInstallTaskFactory(parentInstallTask, requestedProfileName, minecraftVersionName, modLoaderVersion, profileImagePath, groupId, enableOptionsOverride,
                addonProjectId, reportsStatus, projectsVersionsToInstall, installSource);
        }

        public DeleteProfileInstallTask CreateDeleteProfileInstallTask(MinecraftGameInstance instance, bool deleteBackups = true, string operationId = null)
        {
            // Omitting deleteBackups passes true, so a caller who wants to keep backups must pass
            // false explicitly.
            return _deleteProfileInstallTaskFactory(instance, deleteBackups, operationId);
        }

        /// <summary>
        /// A null instance is passed through unchanged to the trim task.
        /// </summary>
        public TrimBackupsInstallTask CreateTrimBackupsInstallTask(
            IInstallTask root,
            int instancesToKeep,
            MinecraftGameInstance instance = null,
            ProgressReportType reportsStatus = ProgressReportType.None)
        {
            // instancesToKeep is forwarded without a range check, so zero or negative counts reach
            // the trim task as given.
            return _trimBackupsInstallTask.Invoke(root, instancesToKeep, instance, reportsStatus);
        }

        public ModpackInstallTask CreateModpackInstallTask(
            Project project,
            int fileId,
            string profileNameOverride = null,
            bool ignoreAvailableSpace = false,
            InstallSource installSource = InstallSource.Default,
            string installPath = null,
            string operationId = null)
        {
            // A new ProjectAdapter is created on each call around the given Project. fileId and
            // the optional path, name and operation values are forwarded without checks.
            return _modpackInstallTaskFactory.Invoke(new ProjectAdapter(project), fileId, profileNameOverride, ignoreAvailableSpace, installSource, installPath, operationId);
        }
    
        public LaunchMinecraftTask CreateLaunchMinecraftTask(IInstallTask rootTask, MinecraftGameInstance minecraftInstance, LaunchModpackCommand launchModpackCommand)
        {
            return _launchMinecraftTaskFactory.Invoke(rootTask, minecraftInstance, launchModpackCommand);
        }

        public ModpackUpdateInstallTask CreateModpackUpdateInstallTask(MinecraftGameInstance minecraftInstance, int fileID, bool backupInstance)
        {
            // Neither fileID nor backupInstance has a default, so every caller has to decide
            // whether the instance is backed up before the update.
            return _modpackUpdateInstallTaskFactory.Invoke(minecraftInstance, fileID, backupInstance);
        }

        public MinecraftInstanceImportInstallTask CreateMinecraftInstanceImportInstallTask(string fileName, bool deleteSource, bool skipOverrides = false)
        {
            // skipOverrides defaults to false, so omitting it passes false.
            return _minecraftInstanceImportInstallTaskFactory.Invoke(fileName, deleteSource, skipOverrides);
        }

        public LaunchVanillaMinecraftTask CreateLaunchVanillaMinecraftTask(IInstallTask rootTask, LaunchModpackCommand launchModpackCommand)
        {
            return _launchVanillaMinecraftTaskFactory.Invoke(rootTask, launchModpackCommand);
        }

        public MinecraftRepairInstallTask CreateMinecraftRepairInstallTask(IInstallTask rootTask, bool terminateRunningProcesses = false)
        {
            // terminateRunningProcesses defaults to false, so running processes are left alone
            // unless a caller passes true.
            return _minecraftRepairInstallTaskFactory.Invoke(rootTask, terminateRunningProcesses);
        }

        public DuplicateProfileInstallTask CreateDuplicateProfileInstallTask(MinecraftGameInstance instance, string name)
        {
            // The name is forwarded unchecked, so null, empty or duplicate names reach the
            // duplicate task as given.
            return _duplicateProfileInstallTaskFactory.Invoke(instance, name);
        }
}
}
