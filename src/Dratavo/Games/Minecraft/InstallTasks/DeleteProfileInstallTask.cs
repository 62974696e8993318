/*
 * Deletes a game instance and its data as an install task. The constructor ties the instance's
 * install token to this task before anything runs. The run then clears read-only attributes, waits
 * up to two seconds for the folder to be unlocked, and deletes the install directory unless it is
 * the configured instance root. It can then trim backups through a child task, and finally removes
 * the instance's database record. Completion publishes an event that carries the outcome for
 * subscribers.
 */
using Dratavo.Common.Extensions;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Radium.Utilities;

namespace Dratavo.Games.Minecraft.InstallTasks
{
    public class DeleteProfileInstallTask : BaseInstallTask
    {
        public delegate DeleteProfileInstallTask Factory(MinecraftGameInstance instance, bool deleteBackups = true, string operationId = null);

        private readonly IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;
        private readonly IEventBusService _eventBusService;
        private readonly MinecraftGameInstance _instance;
        private readonly bool _deleteBackups;
        /// <summary>
        /// Returns true when the directory is unlocked within the timeout; callers may inject their
        /// own check, otherwise the recursive FolderUtility wait is used.
        /// </summary>
        private readonly Func<DirectoryInfo, TimeSpan, Task<bool>> _waitUntilUnlockedAsync;

        public DeleteProfileInstallTask(
            IMinecraftInstallTaskFactory minecraftInstallTaskFactory,
            IEventBusService eventBusService,
            MinecraftGameInstance instance,
            bool deleteBackups = true,
            string operationId = null,
            Func<DirectoryInfo, TimeSpan, Task<bool>> waitUntilUnlockedAsync = null
        ) : base(null, operationId)
        {
            _minecraftInstallTaskFactory = minecraftInstallTaskFactory;
            _eventBusService = eventBusService;
            _instance = instance;
            _deleteBackups = deleteBackups;
            _waitUntilUnlockedAsync = waitUntilUnlockedAsync ?? ((dir, timeout) => FolderUtility.WaitUntilUnlockedRecursiveAsync(dir, timeout));

            // A side effect of construction: the instance's install token now refers to this
            // task's token, so status set here shows on the instance.
            _instance.InstallToken = Token;
            Token.StatusTitle = Dratavo_Radium_Localization_L.Minecraft_Addon_Deleting;
        }

        protected override async Task<object> OnRunAsync()
        {
            FolderUtility.RemoveReadonlyAttribute(_instance.InstallDirectory);

            // Fails before anything is deleted; only read-only attributes have changed at this
            // point.
            if (!await _waitUntilUnlockedAsync(_instance.InstallDirectory, TimeSpan.FromSeconds(2)))
            {
                throw new InstallTaskFailedException(new IOException(), null, "Files are locked, cannot delete.");
            }

            var baseDir = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot);

            // A case-insensitive match against the instance root skips file deletion, so the whole
            // root is never removed; backups and the database record are still handled below.
            if (!_instance.InstallPath.Equals(baseDir, StringComparison.InvariantCultureIgnoreCase))
            {
                SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_DeletingFiles, "Deleting files...");
                Logger.Info($"Deleting all files in Minecraft instance at: {_instance.InstallDirectory.FullName}");
                await DeleteFolderAsync(_instance.InstallDirectory);
                // DirectoryInfo caches Exists, so without Refresh the check below would read the
                // state from before the delete.
                _instance.InstallDirectory.Refresh();

                if (_instance.InstallDirectory.Exists)
                {
                    throw new InstallTaskFailedException(new IOException(), null, "Failed to delete instance files.");
                }
            }

            if (_deleteBackups)
            {
                // The trim task is created with 0 for this instance and awaited inline, so it
                // finishes before the record is removed.
                var deleteBackupsTask = _minecraftInstallTaskFactory.CreateTrimBackupsInstallTask(this, 0, _instance);
                await (Task<object>)deleteBackupsTask.RunImmediatelyAsync();
            }

            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_RemovingProfile, "Removing profile...");

            Logger.Info($"Deleting game instance at {_instance.InstallPath}");
            // Record removal comes last, so a failure thrown above leaves the database entry in
            // place.
            _instance?.RemoveFromDatabase();

            return default;
        }

        protected override Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            if (_instance == null)
                return Task.CompletedTask;

            // The event carries the completion reason and the exception message, which is null
            // when no exception was recorded.
            return _eventBusService.Publish(new DeleteModpackCompletedEvent(_instance.Guid.ToString(), _instance.ModpackProjectID, OperationContext.OperationId, args.Reason, args.Exception?.Message));
        }
    }
}
