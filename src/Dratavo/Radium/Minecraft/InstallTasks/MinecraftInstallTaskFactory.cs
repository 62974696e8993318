/*
 * Creates Minecraft install, launch, repair, profile and export tasks by forwarding each call to a
 * delegate factory received through the constructor. Every Create method passes its arguments
 * through unchanged and in order, and returns what the delegate produces. Building the tasks and
 * wiring their dependencies therefore happen in the delegates, not here. A static Instance lets
 * code without constructor injection reach the factory, but it is only populated after SetInstance
 * has been called.
 */
using System.IO;
using Dratavo.Domain.Games;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Radium.Addons;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.Installers;
using Dratavo.Radium.Minecraft.Models;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
    internal class MinecraftInstallTaskFactory : IMinecraftInstallTaskFactory
    {
        /// <summary>
        /// Shared across the process. It stays null until SetInstance assigns it, and each later
        /// call replaces it.
        /// </summary>
        private static MinecraftInstallTaskFactory _instance;
        private readonly MinecraftModpackInstallerProvider.Factory _minecraftModpackInstallerProviderFactory;
        private readonly MinecraftInstanceImportInstallTask.Factory _minecraftInstanceImportInstallTaskFactory;
        private readonly LaunchMinecraftTask.Factory _launchMinecraftTaskFactory;
        private readonly MinecraftInstallTask.Factory _minecraftInstallTaskFactory;
        private readonly MinecraftLauncherInstallTask.Factory _minecraftLauncherInstallTaskFactory;
        private readonly ModpackUpdateInstallTask.Factory _modpackUpdateInstallTaskFactory;
        private readonly ModpackInstallTask.Factory _modpackInstallTaskFactory;
        private readonly MinecraftRepairInstallTask.Factory _minecraftRepairInstallTaskFactory;
        private readonly ProfileInstallTask.Factory _profileInstallTaskFactory;
        private readonly LaunchVanillaMinecraftTask.Factory _launchVanillaMinecraftTaskFactory;
        private readonly MinecraftInstanceExportInstallTask.Factory _minecraftInstanceExportInstallTaskFactory;

        /// <summary>
        /// Reading this before SetInstance has run returns null, so callers depend on setup having
        /// completed first.
        /// </summary>
        public static MinecraftInstallTaskFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The delegates are only stored here, not invoked, so constructing the factory creates no
        /// tasks.
        /// </summary>
        public MinecraftInstallTaskFactory(
            MinecraftModpackInstallerProvider.Factory minecraftModpackInstallerProviderFactory,
            MinecraftInstanceImportInstallTask.Factory minecraftInstanceImportInstallTaskFactory,
            LaunchMinecraftTask.Factory launchMinecraftTaskFactory,
            MinecraftInstallTask.Factory minecraftInstallTaskFactory,
            MinecraftLauncherInstallTask.Factory minecraftLauncherInstallTaskFactory,
            ModpackUpdateInstallTask.Factory modpackUpdateInstallTaskFactory,
            ModpackInstallTask.Factory modpackInstallTaskFactory,
            MinecraftRepairInstallTask.Factory minecraftRepairInstallTaskFactory,
            ProfileInstallTask.Factory profileInstallTaskFactory,
            LaunchVanillaMinecraftTask.Factory launchVanillaMinecraftTaskFactory,
            MinecraftInstanceExportInstallTask.Factory minecraftInstanceExportInstallTaskFactory)
        {
            _minecraftModpackInstallerProviderFactory = minecraftModpackInstallerProviderFactory;
            _minecraftInstanceImportInstallTaskFactory = minecraftInstanceImportInstallTaskFactory;
            _launchMinecraftTaskFactory = launchMinecraftTaskFactory;
            _minecraftInstallTaskFactory = minecraftInstallTaskFactory;
            _minecraftLauncherInstallTaskFactory = minecraftLauncherInstallTaskFactory;
            _modpackUpdateInstallTaskFactory = modpackUpdateInstallTaskFactory;
            _modpackInstallTaskFactory = modpackInstallTaskFactory;
            _minecraftRepairInstallTaskFactory = minecraftRepairInstallTaskFactory;
            _profileInstallTaskFactory = profileInstallTaskFactory;
            _launchVanillaMinecraftTaskFactory = launchVanillaMinecraftTaskFactory;
            _minecraftInstanceExportInstallTaskFactory = minecraftInstanceExportInstallTaskFactory;
        }

        /// <summary>
        /// Does no null or duplicate check, so the last call wins.
        /// </summary>
        public static void SetInstance(MinecraftInstallTaskFactory minecraftInstallTaskFactory)
        {
            _instance = minecraftInstallTaskFactory;
        }

        /// <summary>
        /// Unlike most methods here, this returns the ModpackInstallerProvider type. By default,
        /// options is ModpackInstallOptions.None and allowModloaderlessInstalls is false.
        /// </summary>
        public ModpackInstallerProvider CreateMinecraftModpackInstallerProvider(IInstallTask installTask, DirectoryInfo source, BaseAddon addon, MinecraftGameInstance instance, DirectoryInfo backupDirectory, ModpackInstallOptions options = ModpackInstallOptions.None, bool allowModloaderlessInstalls = false)
        {
            return _minecraftModpackInstallerProviderFactory(installTask, source, addon, instance, backupDirectory, options, allowModloaderlessInstalls);
        }

        /// <summary>
        /// The import task is built from the file name alone.
        /// </summary>
        public IInstallTask CreateMinecraftInstanceImportInstallTask(string fileName)
        {
            return _minecraftInstanceImportInstallTaskFactory(fileName);
        }

        /// <summary>
        /// terminateRunningProcesses defaults to false and reaches the delegate unchanged.
        /// </summary>
        public IInstallTask CreateLaunchMinecraftTask(IInstallTask rootTask, MinecraftGameInstance minecraftInstance, bool terminateRunningProcesses = false)
        {
            return _launchMinecraftTaskFactory(rootTask, minecraftInstance, terminateRunningProcesses);
        }

        public IInstallTask CreateMinecraftInstallTask(IInstallTask installTask, MinecraftGameInstance instance)
        {
            return _minecraftInstallTaskFactory(installTask, instance);
        }

        public IInstallTask CreateMinecraftLauncherInstallTask(IInstallTask rootTask, string installRoot)
        {
            return _minecraftLauncherInstallTaskFactory(rootTask, installRoot);
        }

        /// <summary>
        /// Returned as IInstallTask, whereas CreateModpackInstallTask returns the concrete task
        /// type.
        /// </summary>
        public IInstallTask CreateModpackUpdateInstallTask(MinecraftGameInstance minecraftInstance, AddonInstance addonInstance, int fileID)
        {
            return _modpackUpdateInstallTaskFactory(minecraftInstance, addonInstance, fileID);
        }

        /// <summary>
        /// When the optional arguments are left out, the delegate receives a null profile name
        /// override, false for ignoreAvailableSpace and InstallSource.Unknown.
        /// </summary>
        public ModpackInstallTask CreateModpackInstallTask(
            BaseAddon addon,
            int fileId,
            string profileNameOverride = null,
            bool ignoreAvailableSpace = false,
            InstallSource installSource = InstallSource.Unknown)
        {
            return _modpackInstallTaskFactory(addon, fileId, profileNameOverride, ignoreAvailableSpace, installSource);
        }

        public MinecraftRepairInstallTask CreateMinecraftRepairInstallTask(IInstallTask installTask,
            bool terminateRunningProcesses = false)
        {
            return _minecraftRepairInstallTaskFactory(installTask, terminateRunningProcesses);
        }

        /// <summary>
        /// The defaults are: options override enabled, addonProjectId 0, reportsStatus Complete,
        /// modsToInstall null and InstallSource.Unknown. All ten arguments reach the delegate in
        /// declaration order.
        /// </summary>
        public ProfileInstallTask CreateProfileInstallTask(IInstallTask parentInstallTask, string requestedProfileName, string minecraftVersionName, MinecraftModLoaderVersion modLoaderVersion, string profileImagePath, bool enableOptionsOverride = true, int addonProjectId = 0, InstallTaskReportsStatusType reportsStatus = InstallTaskReportsStatusType.Complete, ModsToInstall[] modsToInstall = null, InstallSource installSource = InstallSource.Unknown)
        {
            return _profileInstallTaskFactory(parentInstallTask, requestedProfileName, minecraftVersionName, modLoaderVersion, profileImagePath, enableOptionsOverride, addonProjectId, reportsStatus, modsToInstall, installSource);
        }

        public LaunchVanillaMinecraftTask CreateLaunchVanillaMinecraftTask(IInstallTask rootTask, bool terminateRunningProcesses = false)
        {
            return _launchVanillaMinecraftTaskFactory(rootTask, terminateRunningProcesses);
        }

        /// <summary>
        /// When MinecraftExportService calls this, profileName receives the request's PackageName.
        /// selectionRoot is null when the request carried no root node.
        /// </summary>
        public MinecraftInstanceExportInstallTask CreateMinecraftInstanceExportInstallTask(MinecraftGameInstance instance, MinecraftExportSelectionItem selectionRoot, string exportPath, string profileName, string packageVersion)
        {
            return _minecraftInstanceExportInstallTaskFactory(instance, selectionRoot, exportPath, profileName, packageVersion);
        }
    }
}
