/*
 * Updates an installed modpack profile in place. It checks that no files are locked, fetches the
 * target file, saves both the instance's properties and its whole folder, clears the old mods and
 * overrides, then runs the addon install and the modpack installer as child tasks. Before each
 * stage the result code is set, so a failure wrapped at the catch reports the stage that failed.
 * On success the new file ID and dates are saved to disk. OnCompleted, attached to the root task,
 * runs Rollback when the root task ends with any reason other than success.
 */
using Dratavo.AddonService.DataModels.Client;
using Dratavo.FenlaLia.Localization;
using Dratavo.Radium.Minecraft.Installers;
using Dratavo.Radium.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.Events;
using Dratavo.Radium.Minecraft.Models;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Models;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
    public class ModpackUpdateInstallTask : HostedModpackInstallTask
    {
        /// <summary>
        /// Fallback for the kept-backup count when the ProfileBackups setting is null or not
        /// positive.
        /// </summary>
        private const int kDefaultBackupsPerInstance = 1;
        private readonly AddonInstance _addonInstance;
        private readonly MinecraftGameInstance _minecraftInstance;
        /// <summary>
        /// Set in BackupExistingPath before the copy starts, so it can point at a partly written
        /// backup.
        /// </summary>
        private DirectoryInfo _backupDirectory;
        /// <summary>
        /// Becomes true only after the folder copy finishes; OnCompleted uses it to choose between
        /// restoring from the backup and merely deleting a partial one.
        /// </summary>
        private bool _hasBackup;
        /// <summary>
        /// Property snapshot taken by BackupExistingInstance and copied back by
        /// RestorePreviousInstance during rollback.
        /// </summary>
        private MinecraftGameInstance _previousInstance;

        public ModpackUpdateInstallTask(MinecraftGameInstance minecraftInstance, AddonInstance addonInstance, int fileID)
            : base(addonInstance.ID, fileID)
        {
            _addonInstance = addonInstance;
            _minecraftInstance = minecraftInstance;
            // Stamps the existing modpack record with this task's token right at construction.
            _minecraftInstance.InstalledModpack.InstallToken = Token;
        }

        public override object Run()
        {
            // Attached before any work, so the handler is in place whichever later step throws.
            RootInstallTask.Completed += OnCompleted;
            _minecraftInstance.InstallToken = Token;

            // The code starts as Success but is overwritten before each risky stage; for example,
            // if BackupExistingPath throws, the code is UnableToBackup when the exception is
            // wrapped below.
            var installResult = new ModpackInstallCompletedEventArgs(_minecraftInstance, ModpackInstallCode.Success);

            if (_addonInstance is null)
            {
                Logger.Error("Existing AddonInstance is not found, aborting update.");
                throw new InstallTaskFailedException(new NullReferenceException(), "AddonInstance is not set");
            }

            AddonFile addOnFile;

            try
            {
                Logger.Info("Starting modpack '" + _addonInstance.Name + "' update.");
                // Checked before anything is modified, so a locked profile aborts with
                // FilesWereLocked and nothing changed.
                if (_minecraftInstance.InstallDirectory.AreAnyFilesLockedRecursive())
                {
                    installResult.ModpackInstallCode = ModpackInstallCode.FilesWereLocked;
                    throw new InstallTaskFailedException(new IOException(), installResult, "Cannot update, files are already in use. Please exit any applications that may be using the files in this profile folder.");
                }

                CheckCancellation();

                installResult.ModpackInstallCode = ModpackInstallCode.UnableToRetrieveAddonFile;
                addOnFile = GetAddOnfile();

                CheckCancellation();

                installResult.ModpackInstallCode = ModpackInstallCode.UnableToBackup;
                // Properties are saved before the folder copy; both snapshots are needed for a
                // full rollback.
                BackupExistingInstance();

                BackupExistingPath();

                CheckCancellation();

                installResult.ModpackInstallCode = ModpackInstallCode.UnableToDeleteOldInstallConfigs;
                // Returns the standard-type addons still installed after the cleanup, or null when
                // the currently installed file yields no manifest resources.
                IEnumerable<AddonInstance> installedMods = DeleteMods();
                DeleteOverrides();

                CheckCancellation();

                installResult.ModpackInstallCode = ModpackInstallCode.GeneralFailure;
                var installTask = _minecraftInstance.CreateAddonInstallTask(this, _addonInstance, addOnFile.Id, _minecraftInstance.InstallDirectory);

                RunChild(installTask);

                CheckCancellation();

                // A second provider, built for the new file, unlike the one in DeleteMods, which
                // reads the manifest of the file currently installed.
                ModpackInstallerProvider installer = ModpackInstallerProvider.GetProvider(this, _minecraftInstance, _minecraftInstance.InstallDirectory, _addonInstance, addOnFile, ModpackInstallOptions.Update);

                IEnumerable<ManifestResource> upgradedAddons = installer.GetManifestResources();
                // Skipped when either side is null, which happens when DeleteMods found no
                // manifest for the old file.
                if (upgradedAddons is object && installedMods is object)
                {
                    DeleteUpgradedMods(installedMods, upgradedAddons);
                }

                RunChild(installer);
            }
            catch (InstallTaskCancelledException)
            {
                // Rethrown unchanged so a cancellation is not reported as a failure with the
                // current stage's code.
                throw;
            }
            catch (Exception ex)
            {
                throw new InstallTaskFailedException(ex, installResult, ex.Message);
            }

            // Events are turned off while the four properties change and back on before the save.
            _minecraftInstance.RaisesLagunaEvents = false;
            _minecraftInstance.ModpackFileID = addOnFile.Id;
            _minecraftInstance.FileDate = addOnFile.FileDate;
            _minecraftInstance.InstallDate = DateTime.UtcNow;
            _minecraftInstance.RaisesLagunaEvents = true;
            _minecraftInstance.SaveToDisk();

            installResult.ModpackInstallCode = ModpackInstallCode.Success;
            return installResult;
        }

        /// <summary>
        /// Runs when the root task completes. On any non-success reason it either rolls back from a
        /// complete backup or deletes a partial one. On success it calls PrimaryCategory on the
        /// instance's addon. In both cases it then rechecks for updates, and the finally block
        /// always publishes a task-completed event carrying the instance's Guid.
        /// </summary>
        private void OnCompleted(InstallTaskCompletedEventArgs args)
        {
            try
            {
                if (args.Reason != InstallTaskCompletionReason.Success)
                {
                    StatusTitle = L.Minecraft_InstallTask_Step_CancellingInstall;
                    SetStatus(string.Empty, string.Empty);

                    if (_hasBackup)
                    {
                        SetStatus("Deleting temporary backup...", "Deleting backup...");
                        // Rollback returns true or throws, so this delete runs only after a
                        // successful restore; Rollback may already have removed the folder.
                        if (Rollback())
                        {
                            DeleteFolder(_backupDirectory, null, true, null, InstallTaskReportsStatusType.None);
                        }
                    }
                    else if (_backupDirectory is object)
                    {
                        DeleteFolder(_backupDirectory, null, true, null, InstallTaskReportsStatusType.None);
                    }
                }
                else if (_minecraftInstance is object && _minecraftInstance.Addon is object)
                {
                    _minecraftInstance.Addon.PrimaryCategory();
                }

                //Remove extra update bells
                _minecraftInstance.CheckForUpdates(true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any failure here, including one wrapped by Rollback, surfaces with the
                // UnableToRollBackUpdate code.
                throw new InstallTaskFailedException(ex, new ModpackInstallCompletedEventArgs(null, ModpackInstallCode.UnableToRollBackUpdate));
            }
            finally
            {
                if (_minecraftInstance is object)
                {
                    MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, args.Exception is null ? string.Empty : args.Exception.Message, _minecraftInstance.Guid.ToString(), errorReason: InstallTaskErrorReason.None));
                }
            }
        }

        /// <summary>
        /// Waits for the profile folder to be free, wipes it, copies the backup back with
        /// overwrite, restores the saved properties, then removes the backup. It returns true on
        /// success and wraps any failure as UnableToRollBackUpdate.
        /// </summary>
        private bool Rollback()
        {
            try
            {
                Logger.Info("Waiting for exclusive lock on folder " + _minecraftInstance.InstallDirectory);
                try
                {
                    // The lock check is retried within a five-second window; an AggregateException
                    // from Retry.Do is turned into an IOException, which the outer catch wraps.
                    Retry.Do(() => _minecraftInstance.InstallDirectory.AreAnyFilesLockedRecursive(), TimeSpan.FromSeconds(5), "ModpackUpdateInstallTask.Rollback -> FolerUtility.AreAnyFilesLockedRecursive");
                }
                catch (AggregateException)
                {
                    Logger.Warn("Could not acquire folder lock... aborting");
                    throw new IOException();
                }

                SetStatus(L.Minecraft_InstallTask_Step_RemovingUpdate, L.Minecraft_InstallTask_Step_RemovingUpdate);
                // The whole install directory is deleted first, so files added by the update do
                // not survive the restore.
                DeleteFolder(_minecraftInstance.InstallDirectory, null, true, false, InstallTaskReportsStatusType.None, true);

                SetStatus(L.Minecraft_InstallTask_Step_RestoringBackup, L.Minecraft_InstallTask_Step_RestoringBackup);
                CopyFolder(_backupDirectory, _minecraftInstance.InstallDirectory, overwriteMode: OverwriteMode.Overwrite, errorReportingType: InstallTaskReportsStatusType.None);
                RestorePreviousInstance();

                // DirectoryInfo caches Exists, which is why BackupExistingPath refreshes it after
                // the copy.
                if (_backupDirectory.Exists)
                {
                    SetStatus("Removing backup folder...", "Removing backup folder...");
                    DeleteFolder(_backupDirectory, null, true, null, InstallTaskReportsStatusType.None);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to rollback after update");
                throw new InstallTaskFailedException(ex, new ModpackInstallCompletedEventArgs(null, ModpackInstallCode.UnableToRollBackUpdate));
            }

            return true;
        }

        /// <summary>
        /// For each project ID in the new manifest, uninstalls the first installed mod with that
        /// ID. For example, installed {10, 20, 30} and new manifest {20, 40} uninstalls only 20; 40
        /// has no match and is filtered out as null.
        /// </summary>
        private static void DeleteUpgradedMods(IEnumerable<AddonInstance> installedMods, IEnumerable<ManifestResource> upgradedAddons)
        {
            //Remove duplicate mods
            foreach (AddonInstance installedMod in upgradedAddons.Select(p => p.ProjectID).ToArray().Select(upgradedAddonID => installedMods.FirstOrDefault(p => p.ID == upgradedAddonID)).Where(installedMod => installedMod is object))
            {
                installedMod.Uninstall(true, false, false, true);
            }
        }

        /// <summary>
        /// Reads the manifest of the currently installed file. With no manifest, it deletes the
        /// whole mods folder and returns null. Otherwise it uninstalls the installed mods listed in
        /// that manifest, deletes unmatched files at any depth, and deletes every top-level
        /// subdirectory of the mods folder.
        /// </summary>
        private IEnumerable<AddonInstance> DeleteMods()
        {
            var modsInManifest = ModpackInstallerProvider.GetProvider(this, _minecraftInstance, _minecraftInstance.InstallDirectory, _addonInstance, _addonInstance.InstalledFile, ModpackInstallOptions.Update)
                .GetManifestResources();

            if(modsInManifest is null)
            {
                DeleteFolder(_minecraftInstance.ModsDirectory, null, false);
                return null;
            }

            IEnumerable<int> modAddonIDsInManifest = modsInManifest.Select(p => p.ProjectID);

            var allModFilenames = _minecraftInstance.ModsDirectory.GetMatchingFiles("*.jar;*.zip;*.disabled").Select(p => p.Name);
            //Uninstall mods that are remaining in the manifest, but are installed, to prevent conflicting filenames
            foreach (MinecraftAddonInstance installedMod in modAddonIDsInManifest.Select(modAddonID => _minecraftInstance.GetAddOnById(modAddonID)).Where(addon => addon is object))
            {
                installedMod.Uninstall(true, inStorage: false, deleteFromStorage: false, updateManifest: false);
            }
            //Finish uninstalling any mods from a previous install that don't exist anymore by deleting any non-managed files if the mod isn't installed
            var installedMods = _minecraftInstance.InstalledAddons.Where(p => p.ParentAddon.PackageType == GameSectionPackageMapPackageType.Standard).ToArray();
            // Files whose names are not among the .jar, .zip or .disabled matches are deleted.
            var modFilesToDelete = _minecraftInstance.ModsDirectory.GetFiles("*", SearchOption.AllDirectories)
                .Where(p => !allModFilenames.Contains(p.Name))
                .ToArray();
            SetStatus(L.Minecraft_InstallTask_Step_CleanupMods, "Cleaning up mods...");
            DeleteFiles(modFilesToDelete, errorReportingType: InstallTaskReportsStatusType.None);

            foreach (var subDirectory in _minecraftInstance.ModsDirectory.GetDirectories("*", SearchOption.TopDirectoryOnly))
            {
                SetStatus("Cleaning up mods folder...", "Cleaning up mods...");
                DeleteFolder(subDirectory, null, false, false, InstallTaskReportsStatusType.None);
            }
            return installedMods;
        }

        private void DeleteOverrides()
        {
            //Remove Configs, Scripts, Mods depending on previous install
            SetStatus(L.Minecraft_InstallTask_Step_DeletingOverrides, "Deleting overrides...");
            // A recorded overrides list limits deletion to those paths, taken relative to
            // InstallPath; without one, the configs, scripts and mods folders are removed whole.
            var overrides = _minecraftInstance.ModpackOverrides;
            if (overrides is object)
            {
                var filesToDelete = overrides.Select(p => new FileInfo(Path.Combine(_minecraftInstance.InstallPath, p))).ToArray();
                DeleteFiles(filesToDelete, errorReportingType: InstallTaskReportsStatusType.None);
            }
            else
            {
                SetStatus("Removing configs...", "Removing configs...");
                DeleteFolder(_minecraftInstance.ConfigsDirectory, null, false, errorReportingType: InstallTaskReportsStatusType.None);

                SetStatus("Removing scripts...", "Removing scripts...");
                DeleteFolder(_minecraftInstance.ScriptsDirectory, null, false, errorReportingType: InstallTaskReportsStatusType.None);

                SetStatus("Removing mods...", "Removing mods...");
                DeleteFolder(_minecraftInstance.ModsDirectory, null, false, errorReportingType: InstallTaskReportsStatusType.None);
            }
        }

        private void BackupExistingPath()
        {
            string backupRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.BackupRoot);

            // NextAvailableFolderName keeps a new backup from landing in an existing folder for
            // the same profile name.
            string backupFolder = FolderUtility.NextAvailableFolderName(Path.Combine(backupRoot, FileUtility.GetSafeFilename(_minecraftInstance.Name)));
            _backupDirectory = new DirectoryInfo(backupFolder);

            SetStatus(L.Minecraft_InstallTask_Step_BackupMask.FormatWith(_addonInstance.Name), "Backing up profile...");

            CopyFolder(_minecraftInstance.InstallDirectory, _backupDirectory, errorReportingType: InstallTaskReportsStatusType.None);
            _hasBackup = true;
            // Refreshed so the cached Exists is current when Rollback checks it.
            _backupDirectory.Refresh();

            int backupsToKeep = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ProfileBackups) ?? kDefaultBackupsPerInstance;
            // Non-positive values also fall back, for example 0 becomes 1 while 3 stays 3.
            backupsToKeep = backupsToKeep <= 0 ? kDefaultBackupsPerInstance : backupsToKeep;
            // Trimming runs synchronously, after the new backup has been written.
            new TrimBackupsInstallTask(this, backupsToKeep, _minecraftInstance, InstallTaskReportsStatusType.Default).RunSynchronously();
        }

        private void BackupExistingInstance()
        {
            // Built from the current name, path, game version, project ID and installed file, then
            // filled by CopyProperties, with events off on both instances during the copy.
            _previousInstance = new MinecraftGameInstance(_minecraftInstance.Name, _minecraftInstance.InstallPath, _minecraftInstance.GameVersion, _minecraftInstance.ModpackProjectID, _minecraftInstance.InstalledModpack?.InstalledFile);
            _previousInstance.RaisesLagunaEvents = false;
            _minecraftInstance.RaisesLagunaEvents = false;

            _minecraftInstance.CopyProperties(_previousInstance);

            _minecraftInstance.RaisesLagunaEvents = true;
        }

        private void RestorePreviousInstance()
        {
            _minecraftInstance.RaisesLagunaEvents = false;
            _previousInstance.CopyProperties(_minecraftInstance);
            _minecraftInstance.RaisesLagunaEvents = true;
            // The token is stamped again after the copy-back, then the restored state is saved to
            // disk.
            _minecraftInstance.InstalledModpack.InstallToken = Token;
            _minecraftInstance.SaveToDisk();
        }
    }
}
