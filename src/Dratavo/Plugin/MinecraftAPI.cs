using Dratavo.Logging;
using Dratavo.Plugin.App.Parts;
using Dratavo.Plugin.Models;
using Dratavo.Plugin.Utilities;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.InstallTasks;
using Dratavo.Radium.Minecraft.Models;
using System;
using System.Linq;

namespace Dratavo.Plugin
{
    /// <summary>	Supports interaction with Minecraft. </summary>

    public class MinecraftAPI : PartBaseAPI
    {
        /// <summary>
        /// One logger category, shared by every MinecraftAPI instance.
        /// </summary>
        private readonly static LogCategory _logger = new LogCategory(nameof(MinecraftAPI));
        #region Properties
        /// <summary>
        /// Looked up on each access, like the other wrappers taken from GarreVik.
        /// </summary>
        MinecraftWrapper DratavoMinecraft => GarreVik.Minecraft;

        #endregion

        #region Constructors

        /// <summary>	Constructor. </summary>
        ///
        /// <param name="api">	The API. </param>

        public MinecraftAPI(API api) : base(api)
        {}

        #endregion

        #region Public Methods

        /// <summary>	Gets the installed java versions. </summary>
        ///
        /// <param name="callback">	The callback. </param>

        public async void GetInstalledJavaVersions(Boolean refresh, Callback<MinecraftJavaInfoModel[]> callback)
        {
            // refresh is handed to the wrapper unchanged; this method only reports the list it
            // returns.
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                MinecraftJavaInfoModel[] javaVersions = DratavoMinecraft.GetInstalledJavaVersions(refresh);
                // Unlike the addon sync methods, the callback here is invoked directly, so a null
                // callback throws inside the task.
                callback.Invoke(new CallbackResult<MinecraftJavaInfoModel[]>(true) { data = javaVersions });
            }, callback);
        }

        /// <summary>	Gets install state. </summary>
        ///
        /// <param name="callback">	The callback. </param>

        public async void GetInstallState(Callback<MinecraftInstallState> callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                MinecraftInstallState data = DratavoMinecraft.GetInstallState();
                callback.Invoke(new CallbackResult<MinecraftInstallState>(true) { data = data });
            }, callback);
        }

        /// <summary>	Asks the launcher to check local files and begin install Launcher if needed. </summary>
        ///
        /// <param name="callback">	The callback. </param>

        public async void StartInstallingLauncher(Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                DratavoMinecraft.StartInstallingLauncher();
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Check and see if the given location is valid for installing the launcher in and
        /// 			happy downloading. Result should be checked using the .legacyMessage and
        /// 			.newInstallMessage properties. If those properties are null then the location is
        /// 			considered valid for that install type. </summary>
        ///
        /// <param name="targetFolder">	Pathname of the target folder. </param>
        /// <param name="callback">	   	The callback. </param>

        public async void IsValidLocation(String targetFolder, Callback<MinecraftLauncherFolderValidityResult> callback)
        {
            // Checking a location does not wait for initialization, so the UI can validate a
            // folder before setup has finished.
            await SafeTask.Run(() =>
            {
                // The call itself always reports success; whether the folder is usable is read
                // from the returned result.
                callback.Invoke(new CallbackResult<MinecraftLauncherFolderValidityResult>(true) { data = DratavoMinecraft.IsValidLocation(targetFolder) });
            }, callback);
        }

        /// <summary>	Gets default location for installing the launcher. </summary>
        ///
        /// <param name="callback">	The callback. </param>

        public async void GetDefaultLocation(Callback<String> callback)
        {
            // Also available before initialization, so a default can be offered during setup.
            await SafeTask.Run(() =>
            {
                String url = DratavoMinecraft.GetDefaultLocation();
                callback.Invoke(new CallbackResult<String>(true) { data = url});
            }, callback);
        }

        /// <summary>	Updates the folder where the launcher should be installed in, will move release
        /// 			channel folders if they already exist. </summary>
        ///
        /// <param name="targetFolder">	Pathname of the target folder. </param>
        /// <param name="callback">	   	The callback. </param>

        public async void ChangeLocation(String targetFolder, Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                DratavoMinecraft.ChangeLocation(targetFolder);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Gets the MinecraftInstances. </summary>
        ///
        /// <param name="callback">	The callback. </param>

        public async void GetInstances(Callback<MinecraftInstanceModel[]> callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                MinecraftInstanceModel[] instances = DratavoMinecraft.GetInstances();
                callback.Invoke(new CallbackResult<MinecraftInstanceModel[]>(true) { data = instances });
            }, callback);
        }

        /// <summary>	Gets instances by modpack ID. </summary>
        ///
        /// <param name="modpackId">	Identifier for the modpack. </param>
        /// <param name="callback"> 	The callback. </param>

        public async void GetInstancesByModpackId(Int32 modpackId, Callback<MinecraftInstanceModel[]> callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                MinecraftInstanceModel[] instances = DratavoMinecraft.GetInstancesByModpackId(modpackId);
                callback.Invoke(new CallbackResult<MinecraftInstanceModel[]>(true) { data = instances });
            }, callback);
        }

        /// <summary>   	Gets instance by guid. </summary>
        ///
        /// <param name="guid">		Unique identifier. </param>
        /// <param name="callback"> The callback. </param>

        public async void GetInstanceByGuid(string guid, Callback<MinecraftInstanceModel> callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                var instance = DratavoMinecraft.GetInstanceByGuid(guid);
                callback.Invoke(new CallbackResult<MinecraftInstanceModel>(true) { data = instance });
            }, callback);
        }

        /// <summary>	Cancels the current instance task. </summary>
        ///
        /// <param name="guid">	   	Unique identifier. </param>
        /// <param name="callback">	The callback. </param>

        public async void CancelCurrentInstanceTask(String guid, Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                // Success only means the cancel request returned, not that the running task has
                // already stopped.
                DratavoMinecraft.CancelCurrentInstanceTask(guid);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Creates a modpack. </summary>
        ///
        /// <param name="addonId">	Identifier for the addon. </param>
        /// <param name="fileId"> 	Identifier for the file. </param>
        /// <param name="name">   	The name. </param>
        /// <param name="callback">	The callback. </param>

        public async void CreateModpack(Int32 addonId, Int32 fileId, String name, Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                DratavoMinecraft.CreateModpack(addonId, fileId, name);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Updates a modpack to a specific file. </summary>
        ///
        /// <param name="guid">			Unique identifier. </param>
        /// <param name="fileId">  		Identifier for the file. </param>
        /// <param name="asNewInstance">	True to as new instance. </param>
        /// <param name="callback">		The callback. </param>

        public async void UpdateModpack(String guid, Int32 fileId, Boolean asNewInstance, Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                DratavoMinecraft.UpdateModpack(guid, fileId, asNewInstance);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Deletes the modpack described by guid. </summary>
        ///
        /// <param name="guid">			Unique identifier. </param>
        /// <param name="deleteBackups">	True to delete, false to keep the backups. </param>
        /// <param name="callback">		The callback. </param>

        public async void DeleteModpack(String guid, Boolean deleteBackups, Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                DratavoMinecraft.DeleteModpack(guid, deleteBackups);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Duplicates the modpack with the specified GUID. </summary>
        ///
        /// <param name="guid">		Unique identifier. </param>
        /// <param name="callback">	The callback. </param>

        public async void DuplicateModpack(String guid, Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                DratavoMinecraft.DuplicateModpack(guid);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Launches a Minecraft instance. </summary>
        ///
        /// <param name="data">	  	The launch request. </param>
        /// <param name="callback">   	The callback. </param>

        public async void LaunchInstance(LaunchMinecraftInstanceRequest data, Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                // Success is reported once LaunchInstance returns; whatever the game process does
                // afterwards is not reflected in this callback.
                DratavoMinecraft.LaunchInstance(data);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Launch a vanilla game process. </summary>
        ///
        /// <param name="terminateRunningProcesses">	True to terminate running processes. </param>
        /// <param name="callback">						The callback. </param>

        public async void LaunchVanilla(Boolean terminateRunningProcesses, Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                DratavoMinecraft.LaunchVanilla(terminateRunningProcesses);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Repairs any missing assets, libraries, or binaries. </summary>
        ///
        /// <param name="callback">	The callback. </param>

        public async void RepairInstallation(Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                DratavoMinecraft.RepairInstallation();
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Updates installed addon enabled. </summary>
        ///
        /// <param name="guid">			Unique identifier. </param>
        /// <param name="addonId"> 		Identifier for the addon. </param>
        /// <param name="enabled"> 		True to enabled. </param>
        /// <param name="callback">		The callback. </param>

        public async void UpdateInstalledAddonEnabled(String guid, Int32 addonId, Boolean enabled, Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                DratavoMinecraft.UpdateInstalledAddonEnabled(guid, addonId, enabled);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Updates the Minecraft instance with properties. </summary>
        ///
        /// <param name="guid">			Unique identifier. </param>
        /// <param name="properties">	The properties. </param>
        /// <param name="callback">		The callback. </param>

        public async void UpdateMinecraftInstanceProperties(String guid, UpdateMinecraftInstancePropertiesRequest properties, Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                DratavoMinecraft.UpdateInstanceProperties(guid, properties);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Repairs the minecraft instance. </summary>
        ///
        /// <param name="guid">		Unique identifier. </param>
        /// <param name="callback">	The callback. </param>

        public async void RepairMinecraftInstance(String guid, Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                DratavoMinecraft.RepairInstance(guid);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Creates a custom instance profile for the PC launcher. </summary>
        ///
        /// <param name="data">			The properties for the profile to create. </param>
        /// <param name="callback">   	The callback. </param>

        public async void CreateCustomInstance(CreateMinecraftCustomInstanceRequest data, Callback callback)
        {
            // verify initialization
            if (!await VerifyInitialization(callback)) return;

            // this verification CAN fail
            if (!ProfileInstallTask.IsValidProfileName(data.Name))
            {
                // A failure result with a fixed message; the task never starts.
                callback.Invoke(new CallbackResult(false, "Invalid profile name"));
                return;
            }

            // run this on background thread
            await SafeTask.Run(() =>
            {
                DratavoMinecraft.CreateCustomInstance(data);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Exports the Minecraft instance with the matching GUID as a curseprofile file. </summary>
        ///
        /// <param name="guid">			Unique identifier. </param>
        /// <param name="exportData">  	The export data. </param>
        /// <param name="callback">		The callback. </param>

        public async void ExportInstance(String guid, ExportMinecraftInstanceRequest exportData, Callback callback)
        {
            // verify initialization
            if (!await VerifyInitialization(callback)) return;

            // this verification CAN fail
            if (!ProfileInstallTask.IsValidProfileName(exportData.PackageName))
            {
                callback.Invoke(new CallbackResult(false, "Invalid profile name"));
                return;
            }

            // run this on background thread
            await SafeTask.Run(() =>
            {
                DratavoMinecraft.ExportInstance(guid, exportData);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Gets and hierarchical list of files that can be exported from a profile. </summary>
        ///
        /// <param name="guid">			Unique identifier. </param>
        /// <param name="callback">	The callback. </param>
        public async void GetExportTree(String guid, Callback<MinecraftExportItemModel> callback)
        {
            // verify initialization
            if (!await VerifyInitialization(callback)) return;

            // run this on background thread
            await SafeTask.Run(() =>
            {
                MinecraftExportItemModel exportTree = DratavoMinecraft.GetExportTree(guid);
                // The tree is passed to the result constructor, as with the crash log below,
                // rather than through data with an explicit success flag.
                callback.Invoke(new CallbackResult<MinecraftExportItemModel>(exportTree));
            }, callback);
        }

        /// <summary>	Imports the profile. </summary>
        ///
        /// <param name="sourceZipPath">	Full pathname of the source zip file. </param>
        /// <param name="callback">   	The callback. </param>

        public async void ImportInstance(String sourceZipPath, Callback callback)
        {
            // verify initialization
            if (!await VerifyInitialization(callback)) return;

            // run this on background thread
            await SafeTask.Run(() =>
            {
                DratavoMinecraft.ImportInstance(sourceZipPath);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }
        /// <summary>	Updates the instance modloader version. Will delete the old modloader and download and install the new modloader. </summary>
        ///
        /// <param name="guid">			Unique identifier. </param>
        /// <param name="version">		The new version to set. Must be a valid modloader version for minecraft version of the specified instance. </param>
        /// <param name="callback">		The callback. </param>

        public async void UpdateInstanceModloaderVersion(string guid, string version, Callback callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                // Per its summary, the old modloader is removed before the new one is installed,
                // so a failure partway can leave the instance without a working modloader.
                DratavoMinecraft.UpdateInstanceModloaderVersion(guid, version);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }
        /// <summary>	Gets a crashlog. </summary>
        ///
        /// <param name="callback">	The callback. </param>

        public async void GetInstanceCrashlog(string guid, Callback<String> callback)
        {
            // verify initialization
            if (!await VerifyInitialization(callback)) return;

            // run this on background thread
            await SafeTask.Run(() =>
            {
                string crashlog = DratavoMinecraft.GetInstanceCrashlog(guid);
                callback.Invoke(new CallbackResult<string>(crashlog));
            }, callback);
        }
        /// <summary>	Submits a crashlog. </summary>
        ///
        /// <param name="guid">		  	Unique identifier. </param>
        /// <param name="crashlog">   	The crashlog. </param>
        /// <param name="callback">   	The callback. </param>

        public async void SubmitInstanceCrashlog(string guid, SubmitMinecraftInstanceCrashlogRequest crashlog, Callback callback)
        {
            // verify initialization
            if (!await VerifyInitialization(callback)) return;

            // run this on background thread
            await SafeTask.Run(() =>
            {
                DratavoMinecraft.SubmitInstanceCrashlog(guid, crashlog);
                callback.Invoke(new CallbackResult(true));
            }, callback);
        }
        #endregion
    }
}
