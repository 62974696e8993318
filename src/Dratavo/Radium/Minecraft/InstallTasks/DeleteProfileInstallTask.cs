/*
 * Removes a Minecraft game instance as an install task: refuses when any file in its folder is
 * locked, sends the folder to the recycle bin unless the instance path equals the configured
 * instance root, optionally trims its backups through a child task, and deletes the instance's
 * database record. A completion handler on the root task publishes the outcome and, on success,
 * calls PrimaryCategory on the instance's addon when there is one.
 */
using Dratavo.FenlaLia.Localization;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Utilities;
using System;
using System.IO;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
    public class DeleteProfileInstallTask : BaseInstallTask
    {
        private readonly MinecraftGameInstance _instance;
        private readonly bool _deleteBackups;

        /// <summary>
        /// deleteBackups defaults to true, so callers must pass false to keep the instance's
        /// backups.
        /// </summary>
        public DeleteProfileInstallTask(MinecraftGameInstance instance, bool deleteBackups = true)
        {
            _instance = instance;
            _deleteBackups = deleteBackups;

            // Set this up here so the instance can cancel it if it wants to
            _instance.InstallToken = Token;

            Token.StatusTitle = L.Minecraft_Addon_Deleting;
        }

        public DeleteProfileInstallTask(IInstallTask rootTask, MinecraftGameInstance instance, bool deleteBackups = true)
            : base(rootTask)
        {
            _instance = instance;
            _deleteBackups = deleteBackups;
        }

        public override object Run()
        {
            RootInstallTask.Completed += OnCompleted;

            // The lock check runs before any file is touched, so a locked file fails the whole
            // task with an IOException-wrapped InstallTaskFailedException and leaves files,
            // backups and record intact.
            if (_instance.InstallDirectory.AreAnyFilesLockedRecursive())
            {
                throw new InstallTaskFailedException(new IOException(), null, "Files are locked, cannot delete.");
            }

            // they did not set an install path and use the DefaultInstallDirectory
            // so we need to remove the directory
            if (!_instance.InstallPath.Equals(ElectronSettingsManager.Instance.GetSetting<string>((s) => s.MinecraftSettings.InstanceRoot), StringComparison.InvariantCultureIgnoreCase))
            {
                SetStatus(L.Minecraft_InstallTask_Step_DeletingFiles, "Deleting files...");

                Logger.Info("Deleting all files in Minecraft instance at: " + _instance.InstallDirectory.FullName);
                MoveToRecycleBin(_instance.InstallDirectory, false);
            }

            // Remove backup files if needed
            if (_deleteBackups)
            {
                // Runs synchronously with this task as root, so backups are trimmed before the
                // profile record is removed.
                new TrimBackupsInstallTask(this, 0, _instance).RunSynchronously();
            }

            SetStatus(L.Minecraft_InstallTask_Step_RemovingProfile, "Removing profile...");

            Logger.Info("Deleting game instance at " + _instance.InstallPath);
            // Database removal happens even when the folder step was skipped because the path
            // equalled the instance root.
            _instance?.RemoveFromDatabase();

            return null;
        }

        private void OnCompleted(InstallTaskCompletedEventArgs args)
        {
            if (_instance == null)
            {
                return;
            }

            // Publish UI updates on the instance
            MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, args.Exception != null ? args.Exception.Message : string.Empty, _instance.Guid.ToString()));

            if ((args.Reason == InstallTaskCompletionReason.Succeeded) && (_instance.Addon != null))
            {
                _instance.Addon.PrimaryCategory();
            }
        }
    }
}
