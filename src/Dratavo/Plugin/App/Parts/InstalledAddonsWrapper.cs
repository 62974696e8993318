/*
 * Runs addon operations on game instances: it lists installed addons, installs, updates,
 * uninstalls, deletes saved variables and edits per-addon preferences. Most operations catch every
 * exception and report it as `Success` false with the message, instead of throwing. Install and
 * update both go through `InstallOrUpdateAddon`. That method waits for any running scan, resolves
 * the file from the addon database, has the instance create the task and registers the task with
 * the shared tracker. `Initialize` validates `AddonGameInstance` instances before it initializes
 * the installed addon database with the delegate.
 */
using System;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Plugin.App.Models;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.DesktopService.Features.Mods;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.DesktopService.Features.Mods.Extensions;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.Games;
using Dratavo.Radium.InstallManagement;
using Newtonsoft.Json;

namespace Dratavo.Plugin.App.Parts
{
    internal class InstalledAddonsWrapper : BaseWrapper
    {
        /// <summary>
        /// Created once in the constructor with the tracker delegate. It is shared by
        /// `UpdateAllAddons` and by every single install or update task.
        /// </summary>
        private AddonsInstallTaskTracker _addonsTaskTracker;
        private readonly IInstalledAddonDatabaseDelegate _delegate;

        public InstalledAddonsWrapper(GarreVikWrapper appWrapper, IAddonsInstallTaskTrackerDelegate taskTrackerDelegate_, IInstalledAddonDatabaseDelegate delegate_)
            : base(appWrapper)
        {
            _addonsTaskTracker = new AddonsInstallTaskTracker(taskTrackerDelegate_);
            _delegate = delegate_;
        }

        public void Initialize()
        {
            TaskEx.TryRun(() =>
            {
                GameInstanceDatabase.Instance.ValidateInitializationByType(typeof(AddonGameInstance), false);
            });

            InstalledAddonDatabase.Instance.Initialize(_delegate);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Waits for any running scan first, so the list reflects that scan. Returns null rather
        /// than an empty array when the instance is missing. A malformed GUID throws here because
        /// no catch surrounds these calls.
        /// </summary>
        public InstalledAddonModel[] GetAll(string gameInstanceGuid)
        {
            WaitForInstance(gameInstanceGuid);
            var instance = GameInstanceDatabase.Instance.GetByGuid(new Guid(gameInstanceGuid));
            if (instance == null)
            {
                return null;
            }
            return instance.InstalledAddons.ToInstalledAddonModels();
        }

        public CommonAddonResponse InstallAddon(string gameInstanceGuid, int addonId, int fileId)
        {
            return InstallOrUpdateAddon(gameInstanceGuid, addonId, fileId);
        }


        /// <summary>
        /// When the instance's preference asks for it, saved variables are deleted before the
        /// uninstall, and the result of that deletion is ignored. Any failure, including a bad GUID
        /// string, becomes `Success` false with the exception message.
        /// </summary>
        public UninstallAddonResponse UninstallAddon(string gameInstanceGuid, int addonId)
        {
            var resp = new UninstallAddonResponse();
            try
            {
                var instance = GameInstanceDatabase.Instance.GetByGuid(new Guid(gameInstanceGuid));
                if (instance == null)
                {
                    throw new Exception("Game instance " + gameInstanceGuid + " not found in database.");
                }

                var addonInstance = instance.GetAddonById(addonId);
                if (addonInstance == null)
                {
                    throw new Exception(string.Format(" Addon {0} does not exist within instance {1}", addonId, gameInstanceGuid));
                }

                if (instance.PreferenceDeleteSavedVariables)
                {
                    addonInstance.DeleteSavedVariables();
                }

                // The instance's quick-delete-libraries preference is passed as the second
                // argument.
                var success = addonInstance.Uninstall(false, instance.PreferenceQuickDeleteLibraries, false, true);
                resp.Success = success;
                resp.Error = (success) ? null : "internal error";
                return resp;
            }
            catch (Exception e)
            {
                Logger.Error(e, "UninstallAddonInstance(): " + e.Message);
                resp.Success = false;
                resp.Error = e.Message;
                return resp;
            }
        }

        /// <summary>
        /// Unlike install and update, this does not wait for a scan in progress.
        /// </summary>
        public CommonAddonResponse DeleteSavedVariables(string gameInstanceGuid, int addonId)
        {
            var resp = new CommonAddonResponse(true);
            try
            {
                var instanceGuid = new Guid(gameInstanceGuid);
                IGameInstance instance = GameInstanceDatabase.Instance.GetByGuid(instanceGuid);
                if (instance == null)
                {
                    throw new Exception("Game instance " + gameInstanceGuid + " not found!.");
                }
                var addonInstance = instance.GetAddonById(addonId);
                if (addonInstance == null)
                {
                    throw new Exception(String.Format("Addon {0} does not exist within instance {1}", addonId, gameInstanceGuid));
                }

                var success = addonInstance.DeleteSavedVariables();
                resp.Success = success;
                resp.Error = (success) ? null : "internal error";
                return resp;
            }
            catch (Exception e)
            {
                Logger.Error(e, "DeleteSavedVariables(): " + e.Message);
                resp.Success = false;
                resp.Error = e.Message;
                return resp;
            }
        }

        /// <summary>
        /// Success here means `UpdateAll` accepted the work with the shared tracker. A missing
        /// instance is raised as `InstallTaskFailedException` with `DiskPathNotAccessibleError`, so
        /// the first catch also fills in `ErrorCode`.
        /// </summary>
        public CommonAddonResponse UpdateAllAddons(string gameInstanceGuid)
        {
            var resp = new CommonAddonResponse(true);
            try
            {
                var instance = GameInstanceDatabase.Instance.GetByGuid(new Guid(gameInstanceGuid));
                if (instance == null)
                {
                    throw new InstallTaskFailedException(new Exception(), InstallTaskErrorReason.DiskPathNotAccessibleError, "Game instance " + gameInstanceGuid + " not found in database.");
                }

                instance.UpdateAll(false, _addonsTaskTracker);
                resp.Success = true;
                return resp;
            }
            catch (InstallTaskFailedException e)
            {
                Logger.Error(e, "UpdateAllAddons(): " + e.Message);
                resp.Success = false;
                resp.Error = e.Message;
                // The exception's numeric result is cast back to the enum, so the caller receives
                // a typed reason alongside the message.
                resp.ErrorCode = (InstallTaskErrorReason)e.Result;
                return resp;
            }
            catch (Exception e)
            {
                Logger.Error(e, "UpdateAllAddons(): " + e.Message);
                resp.Success = false;
                resp.Error = e.Message;
                return resp;
            }
        }

        public CommonAddonResponse UpdateAddon(string gameInstanceGuid, int addonId, int fileId)
        {
            return InstallOrUpdateAddon(gameInstanceGuid, addonId, fileId, true);
        }

        /// <summary>
        /// Only fields whose nullable value is set are applied. All of them change inside one
        /// `BeginChanges` scope, and this method itself calls no save.
        /// </summary>
        public CommonAddonResponse UpdateInstalledAddonProperties(UpdateInstalledAddonPropertiesRequest request)
        {
            var resp = new CommonAddonResponse(true);
            try
            {
                var guid = new Guid(request.GameInstanceGuid);
                IGameInstance instance = GameInstanceDatabase.Instance.GetByGuid(guid);
                if (instance == null)
                {
                    throw new Exception("Game instance " + request.GameInstanceGuid + " not found!");
                }

                var addonInstance = instance.GetAddonById(request.AddonId);
                if (addonInstance == null)
                {
                    throw new Exception($"Addon {request.AddonId} " + "not found for gameInstance " +request.GameInstanceGuid);
                }
                
                using (addonInstance.BeginChanges())
                {
                    if (request.AlternateFile.HasValue)
                    {
                        addonInstance.PreferenceAlternateFile = (bool)request.AlternateFile;
                    }
                    if (request.AutoInstallUpdates.HasValue)
                    {
                        addonInstance.PreferenceAutoInstallUpdates = (bool)request.AutoInstallUpdates;
                    }
                    if (request.IsIgnored.HasValue)
                    {
                        addonInstance.PreferenceIsIgnored = (bool)request.IsIgnored;
                    }
                    if (request.ReleaseType.HasValue)
                    {
                        addonInstance.PreferenceReleaseType = request.ReleaseType.Value;
                    }
                }
                resp.Success = true;
                return resp;
            }
            catch (Exception e)
            {
                Logger.Error(e, "UpdateInstalledAddonProperties(): " + e.Message);
                resp.Success = false;
                resp.Error = e.Message;
                return resp;
            }
        }

        /// <summary>
        /// Tracing `InstallAddon(g, 123, -1)`: the addon database must still exist, `addonFile`
        /// stays null, and `InstallAddOn(123, null, false)` is called. A file ID that the lookup
        /// cannot resolve also yields null and follows the same path as -1.
        /// </summary>
        private CommonAddonResponse InstallOrUpdateAddon(string gameInstanceGuid, int addonId, int fileId, bool update = false)
        {
            var resp = new CommonAddonResponse(true);
            try
            {
                WaitForInstance(gameInstanceGuid);
                var instance = GameInstanceDatabase.Instance.GetByGuid(new Guid(gameInstanceGuid));
                if (instance == null)
                {
                    throw new Exception("Game instance " + gameInstanceGuid + " not found in database.");
                }

                Dratavo.AddonService.DataModels.Client.AddonFile addonFile = null;
                // A 'fileId' of '-1' requests the default update for the addon rather than a specific file.
                var addonDb = AddonDatabaseManager.Instance.GetDatabase();
                if (addonDb == null)
                {
                    throw new Exception("No addon database exists for game " + gameInstanceGuid);
                }
                addonFile = fileId == -1 ? null : addonDb.GetAddonFileById(addonId, fileId);

                // The `update` flag chooses between the instance's update and install calls, and
                // both receive the same arguments.
                IInstallTask task = (update) ? instance.UpdateAddOn(addonId, addonFile, false)
                                             : instance.InstallAddOn(addonId, addonFile, false);
                // A null task is treated as a failure and is never passed to the tracker.
                if (task == null)
                {
                    string action = update ? "update" : "install";
                    throw new Exception(String.Format("fail to create {0} task for game {1}", action, instance));
                }

                // The tracker receives the request as the caller sent it, so -1 stays as the file
                // ID, along with the task and the `update` flag.
                _addonsTaskTracker.InstallAddonTask(new InstallAddonRequest()
                {
                    addonId = addonId,
                    gameInstanceGuid = gameInstanceGuid,
                    fileId = fileId,
                },
                task,
                update
                );

                resp.Success = true;
                return resp;
            }
            catch (Exception e)
            {
                Logger.Error(e, "InstallOrUpdteAddon: " + e.Message);
                resp.Success = false;
                resp.Error = e.Message;
                return resp;
            }
        }

        /// <summary>
        /// Returns at once for a missing or non-scanning instance. Otherwise it blocks for up to
        /// 10000 ms on `ScanWorkerComplete`, then continues whether or not the scan finished. Wait
        /// errors are logged and swallowed, but a malformed GUID throws before the try.
        /// </summary>
        private void WaitForInstance(string guid)
        {
            var instance = GameInstanceDatabase.Instance.GetByGuid(new Guid(guid));
            if (instance == null)
            {
                return;
            }
            if (!instance.IsScanning)
            {
                return;
            }

            try
            {
                // If the wait handle is null, the expression becomes null, then false through
                // `??`, so there is no wait and no warning. A `WaitOne` timeout returns false, so
                // the negation logs the warning.
                if (!instance.ScanWorkerComplete?.WaitOne(10000) ?? false)
                {
                    Logger.Warn("wait for instance " + guid + " scan to complete timeout");
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "wait for instance " + guid + " scan to complete error");
            }
        }
    }
}
