/*
 * Exposes Minecraft launcher and instance operations to the host app and forwards Minecraft events
 * back to it through a delegate. The constructor subscribes five MinecraftPubSub handlers and
 * Dispose removes them. Initialize is meant to run once: it starts the shared install task queue,
 * the launcher and instance managers, Java discovery and a periodic-task timer. Most instance
 * methods parse a GUID string, look the instance up, throw when it is missing, and then either act
 * directly or enqueue work on MinecraftGameInstance.InstallTaskManager. The event handlers turn
 * GUIDs into instance models, using null when a lookup fails, before calling the delegate.
 */
using System;
using System.Linq;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.ServiceClient;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.Games;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Extensions;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.Exceptions;
using Dratavo.Radium.Minecraft.InstallTasks;
using Dratavo.Radium.Minecraft.Models;
using Dratavo.Radium.Minecraft.Utility;
using Dratavo.ServiceClients;

namespace Dratavo.Plugin.App.Parts
{
    /// <summary>
    /// Holds the delegate that receives forwarded events and the periodic task object created
    /// during Initialize; every other piece of state it uses lives in static or singleton managers.
    /// </summary>
    internal class MinecraftWrapper : BaseWrapper
    {
        /// <summary>
        /// Called by every PubSub handler without a null check, so it has to be non-null whenever a
        /// subscribed event fires.
        /// </summary>
        private IMinecraftDelegate _delegate;
        /// <summary>
        /// Stays null until InitPeriodicTasks runs. The registered timer action reads it through
        /// ?., so a null value makes that run do nothing.
        /// </summary>
        private MinecraftPeriodicTasks _periodicTasks;

        /// <summary>
        /// The delegate is assigned before subscribing, so a handler that fires right away already
        /// has a receiver. Events raised before Initialize are forwarded too.
        /// </summary>
        public MinecraftWrapper(GarreVikWrapper appWrapper, IMinecraftDelegate delegate_) : base(appWrapper)
        {
            _delegate = delegate_;
            RegisterPubSubEvents();
        }

        /// <summary>
        /// Dispose of the wrapper
        /// </summary>
        public override void Dispose()
        {
            // Removing the handlers first stops the static PubSub events from holding this wrapper
            // and calling its delegate after disposal.
            UnregisterPubSubEvents();
            base.Dispose();
        }

        /// <summary>
        /// Call order matters here. Task queue setup comes first, so anything enqueued by later
        /// steps lands on a started manager with its thread limit set. Java discovery and database
        /// validation go through TaskEx.TryRun instead of being called inline. The instance manager
        /// is initialized before its Refresh, and periodic tasks are registered last.
        /// </summary>
        public void Initialize()
        {
            InitGameInstance();

            BaseSingleton<MinecraftInstanceManager>.Instance.ListenForInstanceLocationChanged();

            MinecraftLauncherManager.Instance.Initialize();

            TaskEx.TryRun(() => JavaFinder.Refresh());
            TaskEx.TryRun(() => GameInstanceDatabase.Instance.ValidateInitializationByType(typeof(MinecraftGameInstance), true));

            MinecraftManager.Initialize();
            BaseSingleton<MinecraftInstanceManager>.Instance.Initialize();

            BaseSingleton<MinecraftInstanceManager>.Instance.Refresh();

            InitPeriodicTasks();
        }

        /// <summary>
        /// Builds one model per executable JavaFinder knows, passing each one's zero-based
        /// position; three executables give indices 0, 1 and 2. With refresh false the current list
        /// is used as is, which may still be empty if the refresh started by Initialize has not
        /// finished.
        /// </summary>
        public MinecraftJavaInfoModel[] GetInstalledJavaVersions(bool refresh)
        {
            if (refresh)
                JavaFinder.Refresh();
            return JavaFinder.JavaExecutables.Select((exe, i) => new MinecraftJavaInfoModel(exe, i)).ToArray();
        }

        public MinecraftInstallState GetInstallState()
        {
            // The launcher install is re-checked first, so IsInstalled reflects a fresh check
            // rather than an earlier one. Both roots come from settings and are null when
            // MinecraftSettings is null because of the ?. access.
            MinecraftLauncherManager.Instance.CheckInstall();
            return new MinecraftInstallState
            {
                IsInstalled = MinecraftLauncherManager.Instance.IsValid,
                MinecraftRoot = ElectronSettingsManager.Instance.GetSetting<string>(s => s.MinecraftSettings?.InstallRoot),
                InstanceRoot = ElectronSettingsManager.Instance.GetSetting<string>(s => s.MinecraftSettings?.InstanceRoot),
            };
        }

        /// <summary>
        /// Always requests an install with auto-launch on and a null parent folder, so where it
        /// installs is left to InstallLauncher.
        /// </summary>
        public void StartInstallingLauncher()
        {
            bool autoLaunch = true;
            string parentFolder = null;
            MinecraftLauncherManager.Instance.InstallLauncher(autoLaunch, parentFolder);
        }

        /// <summary>
        /// Takes a directory, and returns whether or not it is a valid
        /// minecraft launcher folder, and also returns details about the folder
        /// </summary>
        /// <param name="targetFolder"></param>
        /// <returns>MinecraftLauncherFolderValidityResult</returns>
        public MinecraftLauncherFolderValidityResult IsValidLocation(string targetFolder) => MinecraftLauncherManager.IsValidLauncherFolder(targetFolder);

        public string GetDefaultLocation() => Radium.DesktopService.Features.Mods.Settings.Minecraft.MinecraftSettings.GetDefaultMinecraftRoot();
        
        /// <summary>
        /// The caller must already have saved targetFolder as the settings' MinecraftRoot; a
        /// mismatch throws. On a match every instance is removed. The finally block runs in both
        /// cases: it re-checks the install, starts a launcher install with auto-launch if the
        /// folder is not valid, and refreshes the instance manager.
        /// </summary>
        public void ChangeLocation(string targetFolder)
        {
            try
            {
                if (ElectronSettingsManager.Instance.GetSetting<string>(s => s.MinecraftSettings.MinecraftRoot) != targetFolder)
                {
                    throw new Exception("Error while changing minecraft install location: newLocation did not match settings MinecraftRoot");
                }

                // Clears all known instances before the finally block's Refresh runs, so the list
                // is rebuilt rather than merged with the old one.
                MinecraftGameInstance.RemoveAllInstances();
                MinecraftLauncherManager.Instance.CheckInstall();

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // This block also runs after the mismatch exception, so even a rejected change
                // ends with an install check, a possible launcher install and an instance refresh.
                MinecraftLauncherManager.Instance.CheckInstall();
                if (!MinecraftLauncherManager.Instance.IsValid)
                {
                    MinecraftLauncherManager.Instance.InstallLauncher(true);
                }

                BaseSingleton<MinecraftInstanceManager>.Instance.Refresh();
            }
        }

        public MinecraftInstanceModel[] GetInstances()
        {
            return MinecraftGameInstance.GetAllInstances().ToMinecraftInstanceModels();
        }

        public MinecraftInstanceModel[] GetInstancesByModpackId(int modpackId)
        {
            return MinecraftGameInstance.GetAllForModpack(modpackId).ToMinecraftInstanceModels();
        }

        public MinecraftInstanceModel GetInstanceByGuid(string guid)
        {
            // new Guid throws FormatException for a malformed string and ArgumentNullException for
            // null before any lookup happens. SafeGetInstanceByGuid relies on every failure here
            // throwing so it can return null.
            MinecraftGameInstance instance = MinecraftGameInstance.GetByID(new Guid(guid));
            if (instance == null)
            {
                throw new Exception("Minecraft Instance not found");
            }
            return instance.ToMinecraftInstanceModel();
        }

        /// <summary>
        /// A missing InstallToken is read as "no running task" and throws. Otherwise the token is
        /// cancelled, and whatever task holds it is left to react.
        /// </summary>
        public void CancelCurrentInstanceTask(string guid)
        {
            MinecraftGameInstance instance = MinecraftGameInstance.GetByID(new Guid(guid));
            if (instance == null)
            {
                throw new Exception("Minecraft Instance not found");
            }
            if (instance.InstallToken == null)
            {
                throw new Exception("Minecraft Instance has no running task");
            }
            instance.InstallToken.Cancel();
        }

        public void CreateModpack(int addonId, int fileId, string name)
        {
            BrowsableAddon addOn = MinecraftAddonDatabase.Instance.GetAddonById(addonId, true);
            if (addOn == null)
            {
                throw new Exception($"Modpack addon id: {addonId} does not exist in the database");
            }

            // A negative fileId selects the parent addon's default file: -1 installs
            // DefaultFileId, while 1234 installs file 1234. The task is initialized before it is
            // enqueued.
            fileId = fileId < 0 ? addOn.ParentAddon.DefaultFileId : fileId;

            var task = new ModpackInstallTask(addOn, fileId, name);
            task.Initialize();

            MinecraftGameInstance.InstallTaskManager.Enqueue(task);
        }

        /// <summary>
        /// A negative fileId falls back to the instance's UpdateFileID. When asNewInstance is true,
        /// a fresh ModpackInstallTask is queued from the installed modpack's addon and the existing
        /// instance is left as it is. Otherwise an update task for this instance is queued.
        /// </summary>
        public void UpdateModpack(string guid, int fileId, bool asNewInstance)
        {
            MinecraftGameInstance instance = MinecraftGameInstance.GetByID(new Guid(guid));
            if (instance == null)
            {
                throw new Exception("Minecraft Instance not found");
            }

            MinecraftAddonInstance modpack = instance.InstalledModpack;

            if (modpack == null)
            {
                throw new Exception($"Addon ID: {instance.Addon.Id} does not exist in the database");
            }

            fileId = fileId < 0 ? instance.UpdateFileID : fileId;
            
            if (asNewInstance)
            {
                // Unlike CreateModpack, no name is passed, so the task is built through the
                // constructor overload without one.
                var task = new ModpackInstallTask(MinecraftAddonDatabase.Instance.GetAddonById(instance.InstalledModpack.ID, true), fileId);
                task.Initialize();

                MinecraftGameInstance.InstallTaskManager.Enqueue(task);
            }
            else
            {
                var updateInstanceTask = new ModpackUpdateInstallTask(instance, modpack, fileId);
                MinecraftGameInstance.InstallTaskManager.Enqueue(updateInstanceTask);
                // Only the in-place update branch raises Queued here, carrying the new task's
                // token, so listeners, including this wrapper's own handler, can show the update
                // as waiting.
                MinecraftPubSub.RaiseMinecraftInstanceTaskProgressChanged(this, new MinecraftInstanceTaskProgressChangedEventArgs(InstallTaskProgressReason.Queued, guid, new InstallTokenModel(updateInstanceTask.Token)));
            }
        }

        public void DeleteModpack(string guid, bool deleteBackups)
        {
            MinecraftGameInstance instance = MinecraftGameInstance.GetByID(new Guid(guid));
            if (instance == null)
            {
                throw new Exception("Minecraft Instance not found");
            }
            // Passes null as the second argument and forwards the caller's choice about deleting
            // backups.
            BaseSingleton<MinecraftInstanceManager>.Instance.Delete(instance, null, deleteBackups);
        }

        public void DuplicateModpack(string guid)
        {
            MinecraftGameInstance instance = MinecraftGameInstance.GetByID(new Guid(guid));
            if (instance == null)
            {
                throw new Exception("Minecraft Instance not found");
            }
            // Clones with null as the second argument and returns once Clone returns.
            BaseSingleton<MinecraftInstanceManager>.Instance.Clone(instance, null);
        }

        /// <summary>
        /// The launch runs synchronously and its failures are mapped. Cancellation becomes "User
        /// cancelled launch", a task failure becomes the message from
        /// getLaunchInstanceErrorMessage, and anything else, including "instance not found", is
        /// logged and rethrown. Only that last path is logged. The specific catches must stay above
        /// the general one or they would never be reached.
        /// </summary>
        public void LaunchInstance(LaunchMinecraftInstanceRequest data)
        {
            try
            {
                TryToLaunchInstance(data);
            }
            catch (InstallTaskCancelledException)
            {
                throw new Exception("User cancelled launch");
            }
            catch (InstallTaskFailedException ex)
            {
                throw new Exception(getLaunchInstanceErrorMessage(data.IsOffline, ex));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Launches plain Minecraft with no instance (null first argument) and blocks until the
        /// task finishes. Cancellation gets the same message as an instance launch.
        /// </summary>
        public void LaunchVanilla(bool terminateRunningProcesses = false)
        {
            try
            {
                LaunchVanillaMinecraftTask task = new LaunchVanillaMinecraftTask(null, terminateRunningProcesses);
                task.RunSynchronously();
            }
            catch (InstallTaskCancelledException)
            {
                throw new Exception("User cancelled launch");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Unlike RepairInstance, this whole-installation repair runs synchronously on the calling
        /// thread instead of going through the install queue.
        /// </summary>
        public void RepairInstallation()
        {
            try
            {
                MinecraftRepairInstallTask task = new MinecraftRepairInstallTask(null);
                task.RunSynchronously();
            }
            catch (InstallTaskCancelledException)
            {
                throw new Exception("User cancelled launch");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Both lookups must succeed, first the instance and then the addon within it, before the
        /// enabled flag is passed on to ToggleDisabled.
        /// </summary>
        public void UpdateInstalledAddonEnabled(string guid, int addonId, bool enabled)
        {
            MinecraftGameInstance instance = MinecraftGameInstance.GetByID(new Guid(guid));
            if (instance == null)
            {
                throw new Exception("Minecraft Instance not found");
            }
            MinecraftAddonInstance installedAddOn = instance.GetAddOnById(addonId);
            if (installedAddOn == null)
            {
                throw new Exception($"Addon: {addonId} not found for instance: {guid}");
            }
            installedAddOn.ToggleDisabled(enabled);
        }

        /// <summary>
        /// Applies only what the request supplies. A null or empty Name and unset nullable fields
        /// are ignored, and a value equal to the current one does not count as a change. The
        /// instance is saved once, and only if something changed. For example, a request with the
        /// same Name and AllocatedMemory 4096 against a current 2048 changes only the memory and
        /// saves once.
        /// </summary>
        public void UpdateInstanceProperties(string guid, UpdateMinecraftInstancePropertiesRequest request)
        {
            try
            {
                MinecraftGameInstance instance = MinecraftGameInstance.GetByID(new Guid(guid));
                if (instance == null)
                {
                    throw new Exception($"Minecraft Instance {guid} not found");
                }

                bool valueChanged = false;
                if (!string.IsNullOrEmpty(request.Name) && instance.Name != request.Name)
                {
                    instance.Name = request.Name;
                    valueChanged = true;
                }
                if (request.IsUnlocked.HasValue)
                {
                    if (instance.IsUnlocked != request.IsUnlocked.Value)
                    {
                        instance.IsUnlocked = request.IsUnlocked.Value;
                        valueChanged = true;
                    }
                }
                if (request.IsMemoryOverride.HasValue)
                {
                    if (instance.IsMemoryOverride != request.IsMemoryOverride.Value)
                    {
                        instance.IsMemoryOverride = request.IsMemoryOverride.Value;
                        valueChanged = true;
                    }
                }
                if (request.AllocatedMemory.HasValue)
                {
                    if (instance.AllocatedMemory != request.AllocatedMemory.Value)
                    {
                        instance.AllocatedMemory = request.AllocatedMemory.Value;
                        valueChanged = true;
                    }
                }
                if (request.PreferredReleaseType.HasValue)
                {
                    // The request's PreferredReleaseType maps onto the instance's
                    // PreferenceReleaseType property.
                    if (instance.PreferenceReleaseType != request.PreferredReleaseType.Value)
                    {
                        instance.PreferenceReleaseType = request.PreferredReleaseType.Value;
                        valueChanged = true;
                    }
                }
                if (valueChanged)
                {
                    instance.SaveToDisk();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns as soon as the version repair is queued, not when it completes. Lookup and
        /// enqueue errors are logged and rethrown.
        /// </summary>
        public void RepairInstance(string guid)
        {
            try
            {
                MinecraftGameInstance instance = MinecraftGameInstance.GetByID(new Guid(guid));
                if (instance == null)
                {
                    throw new Exception($"Minecraft Instance {guid} not found");
                }
                MinecraftRepairVersionInstallTask task = new MinecraftRepairVersionInstallTask(null, instance);
                MinecraftGameInstance.InstallTaskManager.Enqueue(task);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Creates a task that will install a custom minecraft instance
        /// </summary>
        /// <param name="data"></param>
        public void CreateCustomInstance(CreateMinecraftCustomInstanceRequest data)
        {
            try
            {
                // The index stays null when no modloader string is given, so the instance is
                // created without a loader. A string that is given must exactly match the Name of
                // a ModLoaderDatabase entry, or the call throws before anything is queued.
                MinecraftModLoaderIndex index = null;
                if (!data.ModloaderVersionString.IsNullOrEmpty())
                {
                    index = ModLoaderDatabase.Instance.GetCollection().Values.FirstOrDefault(m => m.Name == data.ModloaderVersionString); ;
                    if (index == null)
                    {
                        throw new Exception($"Modloader version {data.ModloaderVersionString} does not exist.");
                    }
                }
                var task = new ProfileInstallTask(null, data.Name, null, data.MinecraftVersionString, index);
                MinecraftGameInstance.InstallTaskManager.Enqueue(task);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        public void ExportInstance(string guid, ExportMinecraftInstanceRequest request)
        {
            try
            {
                // The export itself is handled by MinecraftExportUtiliy; this wrapper only adds
                // logging and rethrows the error.
                MinecraftExportUtiliy.ExportInstance(guid, request);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        public MinecraftExportItemModel GetExportTree(string guid)
        {
            try
            {
                return MinecraftExportUtiliy.GetExportTree(guid);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Fails fast if the zip is missing or the queue reports it is not available, so an import
        /// is only queued while no other install runs. Neither of these failures is logged, because
        /// the checks sit outside any try block.
        /// </summary>
        public void ImportInstance(string sourceZipPath)
        {
            if (!System.IO.File.Exists(sourceZipPath))
            {
                throw new Exception("Import file not found");
            }

            if (MinecraftGameInstance.InstallTaskManager.IsAvailable == false)
            {
                throw new Exception("Cannot start task, another install is in progress");
            }

            MinecraftInstanceImportInstallTask importTask = new MinecraftInstanceImportInstallTask(sourceZipPath);
            MinecraftGameInstance.InstallTaskManager.Enqueue(importTask);
        }

        public void UpdateInstanceModloaderVersion(string guid, string version)
        {
            try
            {
                MinecraftGameInstance instance = MinecraftGameInstance.GetByID(new Guid(guid));
                if (instance == null)
                {
                    throw new Exception($"Minecraft Instance {guid} not found");
                }

                // For Fabric instances, the bare version is turned into a full loader name built
                // from that version and the instance's game version before the lookup. Other
                // loader types look up the version exactly as given.
                if (instance.BaseModLoader?.Type == ModLoaderType.FABRIC)
                {
                    version = MinecraftModloaderHelpers.BuildFabricModLoaderNameWithVersion(version, instance.GameVersion);
                }

                var modLoaderResponse = AddonServiceClient.Instance.GetModloader(version);
                // A failed service call is treated the same as a missing loader. On success, the
                // game version is kept and only the loader changes.
                var loader = modLoaderResponse.Success ? modLoaderResponse.Response : null;
                if (loader == null)
                {
                    throw new Exception($"UpdateMinecraftInstanceModloaderVersion(): Modloader '{version}' not found.");
                }

                instance.ChangeMinecraftVersion(instance.GameVersion, loader);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        public string GetInstanceCrashlog(string guid)
        {
            try
            {
                MinecraftGameInstance instance = MinecraftGameInstance.GetByID(new Guid(guid));
                if (instance == null)
                {
                    throw new Exception($"Minecraft Instance {guid} not found");
                }

                // Returns the result of GetLatestCrashlogFile unchanged; lookup failures are
                // logged and rethrown.
                return instance.GetLatestCrashlogFile();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        public void SubmitInstanceCrashlog(string guid, SubmitMinecraftInstanceCrashlogRequest request)
        {
            try
            {
                MinecraftGameInstance instance = MinecraftGameInstance.GetByID(new Guid(guid));
                if (instance == null)
                {
                    throw new Exception($"Minecraft Instance {guid} not found");
                }

                // The crash log record is created on the service first, stamped with the current
                // UTC time, to get its id. If that call fails, the exception message includes the
                // response error and no upload task is queued.
                var response = AddonServiceClient.Instance.CreateCrashlog(DateTime.UtcNow, request.Reporter, instance.ModpackProjectID, instance.ModpackFileID, request.Message, request.Filename);
                if (!response.Success)
                {
                    throw new Exception($"SubmitMinecraftInstanceCrashlog(): '{response.ResponseException()}'");
                }
                string crashId = response.Response;

                // The queued task carries the service-issued crashId together with the file name,
                // reporter and message, all from the request.
                var task = new MinecraftSubmitCrashlogTask(null, instance, request.Filename, request.Reporter, request.Message, crashId);
                MinecraftGameInstance.InstallTaskManager.Enqueue(task);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        private void InitGameInstance()
        {
            // Subscribes before the queue starts so that saves made by tasks are announced. The
            // thread limit is set before Start is called.
            MinecraftGameInstance.InstancesSaved += OnInstancesSaved;

            int numberOfSimultaneousDownloads = getSimultaneousDownloadsAllowed();
            MinecraftGameInstance.InstallTaskManager.Config.ThreadLimit = numberOfSimultaneousDownloads;
            MinecraftGameInstance.InstallTaskManager.Start();
        }

        private static int getSimultaneousDownloadsAllowed()
        {
            // Falls back to 2 both when the setting cannot be read and when it is null. A stored 5
            // gives 5; an unset value gives 2.
            var numberOfSimultaneousDownloads = ElectronSettingsManager.Instance.GetSetting<int?>(s => s.AddonSettings.SimultaneousDownloads, 2);
            return numberOfSimultaneousDownloads ?? 2;
        }

        /// <summary>
        /// Looks the instance up by its GUID string and blocks while the launch task runs. Failures
        /// surface to LaunchInstance, which decides how each one is reported.
        /// </summary>
        private static void TryToLaunchInstance(LaunchMinecraftInstanceRequest data)
        {
            MinecraftGameInstance instance = MinecraftGameInstance.GetByID(new Guid(data.MinecraftInstanceGuid));
            if (instance == null)
            {
                throw new Exception("Minecraft Instance not found");
            }
            LaunchMinecraftTask task = new LaunchMinecraftTask(null, instance, data.IsOffline, data.TerminateRunningProcesses);
            task.RunSynchronously();
        }

        /// <summary>
        /// Only a Result equal to the Launch failure reason gets a specific message, and that
        /// message depends on offline mode. For Launch while offline the caller sees the reconnect
        /// message; for a null Result or any other reason the caller sees "Could not launch
        /// profile."
        /// </summary>
        private static string getLaunchInstanceErrorMessage(bool isOffline, InstallTaskFailedException ex)
        {
            var errorMessage = "Could not launch profile.";

            if (ex.Result != null && (LaunchMinecraftTaskFailureReason)ex.Result == LaunchMinecraftTaskFailureReason.Launch)
            {
                errorMessage = isOffline
                    ? $"Could not download required files to launch in offline mode. Please reconnect to the network and try again."
                    : $"Could not download required files.";
            }

            return errorMessage;
        }
        
        /// <summary>
        /// Creates the MinecraftPeriodicTasks object, registers a single PeriodicTask whose action
        /// runs it, and only then starts the shared timer.
        /// </summary>
        private void InitPeriodicTasks()
        {
            Logger.Info("Initializing tasks");
            
            this._periodicTasks = new MinecraftPeriodicTasks();

            var periodicTasks = BaseSingleton<PeriodicTasks>.Instance;
            var task = new PeriodicTask
            {
                RunAction = () => this._periodicTasks?.DoPeriodicTasks()
            };
            periodicTasks.Implementation.RegisterTask(task);
            periodicTasks.StartTimer();
        }

        /// <summary>
        /// Each of these five subscriptions has a matching removal in UnregisterPubSubEvents; keep
        /// the two lists in step when adding events.
        /// </summary>
        private void RegisterPubSubEvents()
        {
            MinecraftPubSub.MinecraftInstancesChanged += MinecraftPubSub_MinecraftInstancesChanged;
            MinecraftPubSub.MinecraftInstanceTaskProgressChanged += MinecraftPubSub_MinecraftInstanceTaskProgressChanged;
            MinecraftPubSub.MinecraftInstanceTaskCompleted += MinecraftPubSub_MinecraftInstanceTaskCompleted;
            MinecraftPubSub.MinecraftLauncherInstallCompleted += MinecraftPubSub_MinecraftLauncherInstallCompleted;
            MinecraftPubSub.MinecraftLauncherInstallProgressChanged += MinecraftPubSub_MinecraftLauncherInstallProgressChanged;
        }

        /// <summary>
        /// Removes the same five handlers that RegisterPubSubEvents added, so none stays attached
        /// to the static events.
        /// </summary>
        private void UnregisterPubSubEvents()
        {
            MinecraftPubSub.MinecraftInstancesChanged -= MinecraftPubSub_MinecraftInstancesChanged;
            MinecraftPubSub.MinecraftInstanceTaskProgressChanged -= MinecraftPubSub_MinecraftInstanceTaskProgressChanged;
            MinecraftPubSub.MinecraftInstanceTaskCompleted -= MinecraftPubSub_MinecraftInstanceTaskCompleted;
            MinecraftPubSub.MinecraftLauncherInstallCompleted -= MinecraftPubSub_MinecraftLauncherInstallCompleted;
            MinecraftPubSub.MinecraftLauncherInstallProgressChanged -= MinecraftPubSub_MinecraftLauncherInstallProgressChanged;
        }
        
        private void MinecraftPubSub_MinecraftLauncherInstallProgressChanged(object sender, MinecraftLauncherInstallProgressEventArgs e)
        {
            _delegate.OnMinecraftLauncherInstallProgress(e.Reason);
        }

        /// <summary>
        /// Makes one delegate call per GUID in the event. A GUID whose instance cannot be resolved
        /// is forwarded with a null model, so the delegate must accept null.
        /// </summary>
        private void MinecraftPubSub_MinecraftInstancesChanged(object sender, MinecraftInstancesChangedEventArgs e)
        {
            foreach (var guid in e.Guids)
            {
                var minecraftInstance = SafeGetInstanceByGuid(guid);
                _delegate.OnMinecraftInstanceChanged(minecraftInstance, e.Reason);
            }
        }

        private void MinecraftPubSub_MinecraftInstanceTaskProgressChanged(object sender, MinecraftInstanceTaskProgressChangedEventArgs e)
        {
            // The GUID is passed next to the possibly null model, so the receiver can still
            // identify the instance after a failed lookup.
            var instance = SafeGetInstanceByGuid(e.GameInstanceGuid);
            _delegate.OnMinecraftInstanceTaskProgressChanged(e.Reason, e.GameInstanceGuid, instance, e.Token);
        }

        private void MinecraftPubSub_MinecraftInstanceTaskCompleted(object sender, MinecraftInstanceTaskCompletedEventArgs e)
        {
            // Forwards every completion detail, including the vanilla flag. The model is null when
            // the GUID does not resolve, for example for a vanilla launch without an instance.
            var instance = SafeGetInstanceByGuid(e.MinecraftInstanceGuid);
            _delegate.OnMinecraftInstanceTaskCompleted(e.Reason, e.Message, e.MinecraftInstanceGuid, instance, e.ErrorReason, e.Name, e.IsVanilla);
        }

        private void MinecraftPubSub_MinecraftLauncherInstallCompleted(object sender, MinecraftLauncherInstallCompletedEventArgs e)
        {
            _delegate.OnMinecraftLauncherInstallComplete(e);
        }

        private void OnInstancesSaved(object sender, EventArgs e)
        {
            // Any save announces every current instance as Updated, not only the one that was
            // saved. The event then comes back through MinecraftPubSub_MinecraftInstancesChanged
            // to the delegate.
            string[] guids = MinecraftGameInstance.GetAllInstances().Select(i => i.Guid.ToString()).ToArray();
            MinecraftPubSub.RaiseMinecraftInstancesChanged(this, new MinecraftInstancesChangedEventArgs(MinecraftInstancesChangedReason.Updated, guids));
        }

        /// <summary>
        /// Catches every exception from GetInstanceByGuid, whether the GUID is malformed, the
        /// instance is not found or model conversion fails, and returns null. This way the event
        /// handlers that use it never throw back into the code that raised the event.
        /// </summary>
        private MinecraftInstanceModel SafeGetInstanceByGuid(string guid)
        {
            try
            {
                return GetInstanceByGuid(guid);
            }
            catch
            {
                return null;
            }
        }
    }
}
