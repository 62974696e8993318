/*
 * Creates a new Minecraft profile. It builds a game instance in a new folder derived from the
 * requested name and registers it. A child task then installs the game version and base mod
 * loader. After that the profile image and instance are saved to disk and any requested addon
 * files are installed. The task subscribes to its own Completed event: an outcome other than
 * Complete deletes the folder and database entry, every outcome publishes an event for the
 * profile, and a complete Fabric install also gets the latest Fabric API.
 */
using Dratavo.Radium.Minecraft.DesktopService;
using System;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Mods;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Radium.InstallManagement.Services;
using Dratavo.Logging;
using Dratavo.Radium.Minecraft.Mods;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.Enumerations;
using System.IO;
using Dratavo.FenlaLia.Localization;
using Dratavo.Radium.Auth;
using Dratavo.Domain.Minecraft.ModLoader;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
    public class ProfileInstallTask : BaseInstallTask
    {
        #region Fields

        private readonly int _addonProjectId;
        private readonly IProfileImageService _profileImageService;
        private readonly string _author;
        private readonly string _minecraftVersionName;
        private readonly MinecraftModLoaderVersion _modLoaderVersion;
        private readonly string _requestedProfileName;
        private readonly string _profileImagePath;
        private readonly ModsToInstall[] _modsToInstall;
        private readonly InstallSource _installSource;
        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Looks up the loader for the index in ModLoaderDatabase, then hands off to the other
        /// constructor, so both constructors set the same fields.
        /// </summary>
        public ProfileInstallTask(IInstallTask parentInstallTask, IProfileImageService profileImageService, string requestedProfileName, string author, string minecraftVersionName, MinecraftModLoaderIndex modLoaderIndex, string profileImagePath, int addonProjectId = 0, InstallTaskReportsStatusType reportsStatus = InstallTaskReportsStatusType.NONE, ModsToInstall[] modsToInstall=null, InstallSource installSource = InstallSource.NORMAL)
            : this (parentInstallTask, profileImageService, requestedProfileName, author, minecraftVersionName, ModLoaderDatabase.Instance.GetModLoader(modLoaderIndex), profileImagePath, addonProjectId, reportsStatus, modsToInstall, installSource)
        {}

        /// <summary>
        /// For a regular Vanilla Minecraft install, a profileImage is not needed.
        /// For Forge and other versions, the profile image is used.
        /// </summary>
        public ProfileInstallTask(IInstallTask parentInstallTask, IProfileImageService profileImageService, string requestedProfileName, string author, string minecraftVersionName, MinecraftModLoaderVersion modLoaderVersion, string profileImagePath, int addonProjectId = 0, InstallTaskReportsStatusType reportsStatus = InstallTaskReportsStatusType.NONE, ModsToInstall[] modsToInstall=null, InstallSource installSource = InstallSource.NORMAL)
            : base(parentInstallTask, reportsStatus)
        {
            // Trimming strips outer spaces before the folder name is derived, so "  My Pack "
            // becomes "My Pack". A null name throws here.
            _requestedProfileName = requestedProfileName.Trim();
            _profileImageService = profileImageService;
            _author = author;
            _minecraftVersionName = minecraftVersionName;
            _modLoaderVersion = modLoaderVersion;
            _profileImagePath = profileImagePath;
            _addonProjectId = addonProjectId;
            _modsToInstall = modsToInstall;
            _installSource = installSource;
        }
        #endregion // Constructor

        #region Properties

        public override bool IsExclusive 
        {
            get 
            {
                return true;
            }
        }

        #endregion

        public override object Run()
        {
            MinecraftGameInstance instance = CreateMinecraftInstance();

            instance.ModpackProjectID = _addonProjectId;
            instance.InstallToken = Token;
            instance.InstallSource = _installSource;

            Logger.Info("Creating new instance at: " + instance.InstallPath);
            // The handler captures this instance, so OnCompletion cleans up and reports the
            // profile created above. It is attached before the database and install steps, so any
            // completion raised after this point reaches OnCompletion.
            Completed += delegate (InstallTaskCompletedEventArgs args) { OnCompletion(args, instance); };

            // The instance is registered and initialized before the child install. The child
            // install reads GameVersion and BaseModLoader, which CreateMinecraftInstance set.
            instance.AddToDatabase();
            instance.Initialize(false);
            MinecraftVersionInstallTask minecraftVersionInstall = new MinecraftVersionInstallTask(this, instance, instance.GameVersion, instance.BaseModLoader);
            RunChild(minecraftVersionInstall);


            // The image and instance files are written only after RunChild has returned.
            _profileImageService.SaveImage(_profileImagePath, instance);
            instance.SaveToDisk();

            // Mods are installed last, into an instance already saved to disk.
            InstallMods(instance);

            return instance;
        }

        private void OnCompletion(InstallTaskCompletedEventArgs args, MinecraftGameInstance instance)
        {
            // Any reason other than Complete rolls the profile back.
            if (args.Reason != InstallTaskCompletionReason.Complete)
            {
                try
                {
                    StatusTitle = Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CancellingInstall;
                    DeleteFolder(instance.InstallDirectory);

                }
                catch (Exception ex)
                {
                    // A failed folder delete is only logged, and the database removal below still
                    // runs.
                    Logger.Error(ex, "Failed to cleanup minecraft instance", instance.InstallPath);
                }

                // This sits outside the try, so the entry is removed even when the folder delete
                // throws.
                instance.RemoveFromDatabase();
            }

            if (instance != null)
            {
                // Subscribers get the completion reason, the exception message (or an empty string
                // when there is no exception) and the profile Guid as a string.
                DesktopService.MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new DesktopService.Models.MinecraftInstanceTaskCompletedEventArgs(
                    completionReason: args.Reason,
                    errorMessage: args.Exception != null ? args.Exception.Message : string.Empty,
                    profileUuid: instance.Guid.ToString()));
                // Runs only when the install completed, so a removed profile is left untouched.
                if (args.Reason == InstallTaskCompletionReason.Complete)
                {
                    InstallFabricApiIfNeeded(instance);
                }
            }
        }

        private void InstallFabricApiIfNeeded(MinecraftGameInstance instance)
        {
            // Returns without installing anything when no loader was given or the loader's name
            // does not map to Fabric.
            if (_modLoaderVersion == null || MinecraftModloaderHelpers.GetModloaderTypeFromName(_modLoaderVersion.Name) != ModLoaderType.Fabric)
            {
                return;
            }

            // The latest Fabric API file is chosen for this instance and installed under the
            // Fabric API project id.
            var addOnFile = MinecraftInstallTaskHelper.GetLatestFabricApiFile(instance);
            instance.InstallAddOn(AddonConstants.kFabricApiModpackId, addOnFile, false, InstallSource.NORMAL);
        }

        #region Helpers

        private MinecraftGameInstance CreateMinecraftInstance()
        {
            // A null path means no usable folder could be derived from the name, and this is
            // reported as a failed install.
            string installDirPath = MinecraftGameInstance.GetNewInstanceInstallPath(
                    _requestedProfileName
                );

            if(installDirPath == null)
            {
                throw new InstallTaskFailedException(new IOException(), null, "Invalid instance folder name");
            }

            DirectoryInfo instanceDirInfo = new DirectoryInfo(installDirPath);
            // The last folder segment of the path becomes the instance name, and the full path
            // becomes its install path. The author falls back to the signed-in session's display
            // name, or null when there is no session.
            MinecraftGameInstance instance = new MinecraftGameInstance(instanceDirInfo.Name, instanceDirInfo.FullName, _minecraftVersionName)
            {   
                CustomAuthor = _author ?? SessionManager.Instance?.Session?.DisplayName,
                IsUnlocked = true,
                InstallDate = DateTime.UtcNow,
            };

            // Both folders are created only when missing, so an existing folder is reused as is.
            if (!instance.InstallDirectory.Exists)
            {
                instance.InstallDirectory.Create();
            }
            if(!instance.ModsDirectory.Exists)
            {
                instance.ModsDirectory.Create();
            }

            // A missing maximum-memory setting becomes 0.
            instance.AllocatedMemory = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.MaxMemoryAllocation ?? 0);

            // The default ProjectFileReleaseType is passed as the fallback for this setting.
            instance.PreferenceReleaseType = ElectronSettingsManager.Instance.GetSetting(s =>
            {
                return s.MinecraftSettings.PreferredReleaseFile;
            }, default(ProjectFileReleaseType));

            // With no loader version, BaseModLoader keeps whatever value the instance starts with.
            if (_modLoaderVersion != null)
            {
                instance.BaseModLoader = _modLoaderVersion;
            }

            return instance;
        }

        #endregion Helpers

        private void InstallMods(MinecraftGameInstance instance)
        {
            // Without requested mods, no addon lookup or install happens.
            if (_modsToInstall == null || _modsToInstall.Length == 0)
            {
                return;
            }
            foreach (var modToInstall in _modsToInstall)
            {
                AddonFile addonFile = null;
                var addonDb = InstalledAddonDatabase.Instance;
                // The database is checked for each mod. If it is missing, an exception is thrown
                // and the remaining mods are skipped.
                if (addonDb == null)
                {
                    throw new Exception($"No addon database exists for game {instance.Guid}");
                }
                // The file is looked up by addon id and file id, and the result is passed to
                // InstallAddOn without a null check.
                addonFile = addonDb.GetAddonFileById(modToInstall.AddonId, modToInstall.FileId);
                instance.InstallAddOn(modToInstall.AddonId, addonFile, false, InstallSource.NORMAL);
            }
        }
    }
}
