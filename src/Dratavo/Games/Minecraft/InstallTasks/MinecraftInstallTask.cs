/*
 * Installs one vanilla Minecraft version for a game instance as a step inside a parent install
 * task. It makes sure the inherited-version and profile-version folders exist, and reinstalls the
 * launcher when the launcher service reports it invalid. It then checks for three files. If all
 * three exist it stops; otherwise it looks up the version metadata, downloads whichever of the jar
 * and version json are missing, and creates the profile json by copying the version json.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Minecraft.Version;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Core;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Operation;


namespace Dratavo.Games.Minecraft.InstallTasks
{
    public class MinecraftInstallTask : BaseInstallTask
    {
        private readonly IMinecraftVersionRepository _minecraftVersionRepository;
        private readonly IMinecraftLauncherService _minecraftLauncherService;
        private readonly IFileDownloadService _fileDownloadService;
        private readonly IMinecraftInstanceService _minecraftInstanceService;
        private readonly MinecraftGameInstance _instance;

        /// <summary>
        /// Autofac delegate factory: the caller supplies the parent task and the instance, and the
        /// container fills the remaining constructor parameters.
        /// </summary>
        public delegate MinecraftInstallTask Factory(
            IInstallTask installTask,
            MinecraftGameInstance instance
        );

        public MinecraftInstallTask(
            IMinecraftVersionRepository minecraftVersionRepository,
            IMinecraftLauncherService minecraftLauncherService,
            IFileDownloadService fileDownloadService,
            IMinecraftInstanceService minecraftInstanceService,
            IInstallTask installTask,
            MinecraftGameInstance instance
        ) : base(
            installTask
        )
        {
            _minecraftVersionRepository = minecraftVersionRepository;
            _minecraftLauncherService = minecraftLauncherService;
            _fileDownloadService = fileDownloadService;
            _minecraftInstanceService = minecraftInstanceService;
            _instance = instance;
        }

        /// <summary>
        /// Every path returns null, so callers get no value from the result; failure is signalled
        /// only by exceptions.
        /// </summary>
        protected override async Task<object> OnRunAsync()
        {
            Logger.Info("Verifying Minecraft version: " + _instance.GameVersion);

            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CreatingFolder, "Creating folder...");

            // Make sure Folder Exists
            var inheritsPath = new DirectoryInfo(_instance.InheritedVersionPath);
            var versionPath = new DirectoryInfo(_instance.ProfileVersionPath);

            if (!versionPath.Exists)
            {
                Logger.Info("Creating version path: " + _instance.GameVersion);
                versionPath.Create();
            }
                
            if (!inheritsPath.Exists)
            {
                Logger.Info("Creating inheritsPath path: " + _instance.GameVersion);
                inheritsPath.Create();
            }
                
            // CheckInstall must run before IsValid is read, because IsValid is checked right after
            // it.
            _minecraftLauncherService.CheckInstall();

            if (!_minecraftLauncherService.IsValid)
            {
                Logger.Info("Minecraft Launcher is not valid. Reinstalling...");
                await _minecraftLauncherService.InstallLauncherAsync();
                // The instance service is refreshed only after a launcher reinstall.
                _minecraftInstanceService.Refresh();
            }
            // File names come from the folder names. For example, an inherited folder named
            // "1.20.1" gives "1.20.1/1.20.1.jar" and "1.20.1/1.20.1.json".
            var jarDestination      = Path.Combine(inheritsPath.FullName, inheritsPath.Name + ".jar"); 
            var assetsJsonDestination   = Path.Combine(inheritsPath.FullName, inheritsPath.Name + ".json");  
            var jsonProfileDestination  = Path.Combine(versionPath.FullName, versionPath.Name + ".json");

            // The version metadata is queried only when at least one of the three files is absent,
            // so an installed version costs no lookup.
            if (File.Exists(jarDestination) && File.Exists(assetsJsonDestination) && File.Exists(jsonProfileDestination))
            {
                Logger.Info("Minecraft version " + _instance.GameVersion + " already exists... Skipping installation.");
                return null;
            }
                
            Logger.Info("Minecraft version " + _instance.GameVersion + " is not installed. Will now install it.");

            // Get Version Version
            var version = await _minecraftVersionRepository.GetByKeyAsync(_instance.GameVersion);

            // A version missing from the repository stops the task with an exception before any
            // download starts.
            if (version == null)
            {
                Logger.Error("Unable to find Minecraft Version " + _instance.GameVersion + " metadata. Version is not found in the database.");
                throw new Exception("Unable to find Minecraft Version " + _instance.GameVersion + " metadata.");
            }

            // Both URLs are parsed before any download, so an unparsable URL throws before
            // anything is written.
            var jarUri = new Uri(version.JarDownloadUrl);
            var jsonDownloadUri = new Uri(version.JsonDownloadUrl);

            // Each file is checked on its own, so a partial install fetches only the pieces that
            // are missing.
            if (!File.Exists(jarDestination))
            {
                SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallStep_Install_Jarfile.FormatWith(_instance.GameVersion), "Downloading game jar...");
                await _fileDownloadService.DownloadAsync(jarUri, jarDestination, OperationContext);    
            }

            if (!File.Exists(assetsJsonDestination))
            {
                SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallStep_Install_Jarfile.FormatWith(_instance.GameVersion), "Downloading assets json...");
                await _fileDownloadService.DownloadAsync(jsonDownloadUri, assetsJsonDestination, OperationContext);    
            }

            if (!File.Exists(jsonProfileDestination))
            {
                SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallStep_Install_Jarfile.FormatWith(_instance.GameVersion), "Downloading profile json...");
                // By this point the version json exists, either already present or just
                // downloaded. The copy overwrites any target file.
                var oldFileInfo = new FileInfo(assetsJsonDestination);
                oldFileInfo.CopyTo(jsonProfileDestination, true);
            }

            return null;
        }
    }
}
