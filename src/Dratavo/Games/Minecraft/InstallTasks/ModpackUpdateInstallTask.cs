/*
 * Updates an installed modpack in place and reports the outcome. OnRunAsync records the installed
 * pack's manifest file IDs, optionally backs up the instance folder, deletes old overrides,
 * extracts the new file through a child task, removes mods that the diff marks as replaced, runs
 * the manifest installer and then saves the new file ID and date. Before each step it moves
 * installArgs.ModpackInstallCode forward, so a wrapped failure carries the code of the step that
 * threw. The order matters because ReadInstalledPackProjectsAsync has to read the old manifest
 * before extraction replaces it. OnCompletedAsync maps the result to an error reason, starts a
 * rescan and publishes status events.
 */
using Dratavo.FenlaLia.Localization;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Db.Models;
using Dratavo.Domain.Collection;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.Events;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using Dratavo.Games.Minecraft.DesktopService.Models;

namespace Dratavo.Games.Minecraft.InstallTasks
{
    public class ModpackUpdateInstallTask : HostedModpackInstallTask
    {
        /// <summary>
        /// Used when the backup count setting is missing, zero or negative.
        /// </summary>
        private const int kDefaultBackupsPerInstance = 2;
        private readonly AddonInstance _addonInstance;
        private readonly IGameInstanceScanService _gameInstanceScanService;
        private readonly IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;
        private readonly IEventBusService _eventBusService;
        /// <summary>
        /// Takes the instance, the target file ID and the backup flag; the services are not among
        /// its parameters.
        /// </summary>
        public delegate ModpackUpdateInstallTask Factory(MinecraftGameInstance minecraftInstance, int fileID, bool backupInstance);
        private readonly MinecraftGameInstance _minecraftInstance;
        private readonly int _fileId;
        private readonly bool _backupInstance;

        /// <summary>
        /// The file IDs of the installed pack's manifest, captured before the update.
        /// Keyed by project ID. Read when deciding which installed mods to remove.
        /// </summary>
        private Dictionary<int, PackModState> _installedPackFileIdByProjectId = new Dictionary<int, PackModState>();

        /// <summary>
        /// The base receives the modpack's project ID and the target file ID, so minecraftInstance
        /// and its InstalledModpack must be non-null here.
        /// </summary>
        public ModpackUpdateInstallTask(IGameInstanceScanService gameInstanceScanService, IProjectRepository projectRepository, IMinecraftInstallTaskFactory minecraftInstallTaskFactory, IEventBusService eventBusService, MinecraftGameInstance minecraftInstance, int fileID, bool backupInstance)
            : base(projectRepository, minecraftInstance.InstalledModpack.ModID, fileID)
        {
            _addonInstance = minecraftInstance.InstalledModpack;
            _gameInstanceScanService = gameInstanceScanService;
            _minecraftInstallTaskFactory = minecraftInstallTaskFactory;
            _eventBusService = eventBusService;

            _minecraftInstance = minecraftInstance;
            _fileId = fileID;
            _backupInstance = backupInstance;

            // Ties the installed modpack to this task's token.
            _minecraftInstance.InstalledModpack.InstallToken = Token;
        }

        /// <summary>
        /// This starts the actual install run.
        /// </summary>
        protected override async Task<object> OnRunAsync()
        {
            // Starts as Success. The code is overwritten before each step, so the catch below
            // reports the stage that was in progress when an exception was thrown.
            var installArgs = new ModpackInstallCompletedEventArgs(_minecraftInstance, ModpackInstallCode.Success, null);
            // Checked before InstallOperation is set or any status is published, so this failure
            // leaves no operation behind.
            if (_addonInstance == null)
            {
                Logger.Error("Existing AddonInstance is not found, aborting update.");
                throw new InstallTaskFailedException(new NullReferenceException(), "AddonInstance is not set");
            }

            // Set and published as InProgress before any work starts, so listeners see the
            // operation even if the first step fails.
            _minecraftInstance.InstallOperation = new InstallOperation(Token, BuildInstallRequest());
            PublishProjectOperationChangedEvent(ProjectOperationStatus.InProgress);

            ProjectFile file;

            try
            {
                Logger.Info("Starting modpack '" + _addonInstance.Name + "' update.");

                CheckCancellation();
                // If GetAddOnfile throws, the failure carries UnableToRetrieveAddonFile.
                installArgs.ModpackInstallCode = ModpackInstallCode.UnableToRetrieveAddonFile;
                file = GetAddOnfile();
                CheckCancellation();
                installArgs.ModpackInstallCode = ModpackInstallCode.UnableToBackup;

                // The backup is taken before any file of the instance is deleted or replaced.
                if (_backupInstance)
                {
                    await BackupInstanceAsync();
                }
                else
                {
                    Logger.Info("Backup was turned off for this update, updating in place without a copy.");
                }

                CheckCancellation();
                installArgs.ModpackInstallCode = ModpackInstallCode.GeneralFailure;

                // Must run before extraction because it reads the old manifest. When no manifest
                // exists, it clears the mods folder and returns null, which makes
                // DeleteReplacedMods return without removing anything.
                var installedProjects = await ReadInstalledPackProjectsAsync();
                installArgs.ModpackInstallCode = ModpackInstallCode.UnableToDeleteOldInstallConfigs;

                // Runs before extraction so the new archive's files are not deleted afterwards.
                await DeleteOverridesAsync();

                CheckCancellation();
                installArgs.ModpackInstallCode = ModpackInstallCode.GeneralFailure;

                //Download/Extract archive
                var instanceToInstall = _minecraftInstance.CreateAddonInstallTask(
                    this,
                    new ProjectAdapter(_addonInstance),
                    file,
                    _minecraftInstance.InstallDirectory);

                // The child task downloads the new file and extracts it into the instance's
                // install directory.
                await RunChildAsync(instanceToInstall);
                CheckCancellation();

                //Install modpack
                var installerProvider = ModpackInstallerProvider.GetProvider(this, _minecraftInstance, _minecraftInstance.InstallDirectory, null, _addonInstance, ModpackInstallOptions.Update, false);

                // Read after extraction, so this is the new version's manifest. A null result
                // skips mod removal entirely.
                var newResources = installerProvider.GetManifestResources();
                if (newResources != null)
                {
                    // Uses the old file IDs recorded earlier and compares them with the new
                    // manifest.
                    DeleteReplacedMods(installedProjects, newResources);
                }

                // Runs only after replaced mods are uninstalled, so the new files are installed
                // into a cleaned mods set.
                await RunChildAsync(installerProvider);
                CheckCancellation();

                // Laguna events are switched off while the file ID and date change and switched on
                // again before the save.
                _minecraftInstance.RaisesLagunaEvents = false;
                _minecraftInstance.ChangeModpackFileId(file.Id);
                _minecraftInstance.ChangeFileDate(file.FileDate);

                _minecraftInstance.InstallDate = DateTime.UtcNow;
                _minecraftInstance.RaisesLagunaEvents = true;
                _minecraftInstance.SaveToDisk();
                // Reached only when every step finished; this is the value returned.
                installArgs.ModpackInstallCode = ModpackInstallCode.Success;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown unchanged rather than being wrapped as a failure.
                throw;
            }
            catch (Exception ex)
            {
                // Wraps the error with installArgs, whose code names the last step reached. For
                // example, a throw during DeleteOverridesAsync reports
                // UnableToDeleteOldInstallConfigs.
                throw new InstallTaskFailedException(ex, installArgs, ex.Message);
            }

            return installArgs;
        }

        protected override async Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            var completionReason = args.Reason;
            // Starts as General, so the check below depends only on whether the completion reason
            // is Error.
            var operationErrorReason = OperationErrorReason.General;
            var exception = args.Exception;

            if (args.Reason != OperationCompletionReason.Successful)
            {
                // Any reason other than Successful, including cancellation and shutdown, shows the
                // cancelling title and clears the status text.
                StatusTitle = Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CancellingInstall;
                SetStatus(string.Empty, string.Empty);
                Logger.Warn($"Modpack update did not complete. Reason: {args.Reason}, " +
                    "InstancePath: " + _minecraftInstance?.InstallPath);
            }

            if (completionReason == OperationCompletionReason.Error && operationErrorReason == OperationErrorReason.General)
            {
                // Prefers the inner exception, because OnRunAsync wraps failures in
                // InstallTaskFailedException. Disk-full is tested before permissions, so a failure
                // matching both is reported as NotEnoughSpaceOnTheDisk.
                var failure = exception?.InnerException ?? exception;
                if (failure is NotEnoughSpaceOnDiskException || (failure != null && global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(failure)))
                {
                    operationErrorReason = OperationErrorReason.NotEnoughSpaceOnTheDisk;
                }
                else if (FileErrorHelper.IsPermissionRelated(failure))
                {
                    operationErrorReason = OperationErrorReason.Permissions;
                }
            }

            // Started without being awaited, and run for every outcome so the instance state is
            // rescanned after success, failure or cancellation.
            _gameInstanceScanService.RunFullScanAsync(_minecraftInstance.Guid, new GameInstanceScanOptions(true, false, false));

            if (_minecraftInstance == null)
            {
                return;
            }

            // Sends an empty message when no exception was given.
            MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new DesktopService.Models.MinecraftInstanceTaskCompletedEventArgs(completionReason, exception != null ? exception.Message : string.Empty, _minecraftInstance.Guid.ToString(), _minecraftInstance, operationErrorReason));

            // Successful publishes Completed, AppShutdown publishes Pending and Error publishes
            // Failed. Any other reason, such as cancellation, publishes nothing here.
            if (completionReason == OperationCompletionReason.Successful)
            {
                PublishProjectOperationChangedEvent(ProjectOperationStatus.Completed);
            }
            else if (completionReason == OperationCompletionReason.AppShutdown)
            {
                PublishProjectOperationChangedEvent(ProjectOperationStatus.Pending);
            }
            else if (completionReason == OperationCompletionReason.Error)
            {
                PublishProjectOperationChangedEvent(ProjectOperationStatus.Failed);
            }
        }
        private void PublishProjectOperationChangedEvent(ProjectOperationStatus status)
        {
            // Vanilla instances are reported as VanillaModpack and all others as Modpack, matching
            // BuildInstallRequest.
            _eventBusService.Publish(new ProjectOperationChangedEvent(new ProjectOperationItem(OperationContext.OperationId, 432, _addonInstance.ModID, _fileId, _minecraftInstance.Name, status, null, _minecraftInstance.ProfileImagePath, _minecraftInstance.Guid.ToString(), _minecraftInstance.IsVanilla ? ProjectType.VanillaModpack : ProjectType.Modpack, null, false, ProjectOperationType.Update)));
        }

        /// <summary>
        /// Builds the new manifest's state by project ID and takes a snapshot of the non-null
        /// installed mods. Each mod is passed to ModpackUpdateModDiff with its ID, installed file
        /// ID and enabled flag, together with the old manifest state. The mods whose project IDs
        /// come back are uninstalled. installedMods is null when the old version had no manifest.
        /// </summary>
        private void DeleteReplacedMods(IEnumerable<AddonInstance> installedMods, IEnumerable<ManifestResource> newResources)
        {
            if (installedMods == null)
            {
                return;
            }

            var newFileIdByProjectId = new Dictionary<int, PackModState>();
            foreach (var resource in newResources)
            {
                // If a project ID appears more than once, the later resource wins.
                newFileIdByProjectId[resource.ProjectID] = PackModState.From(resource);
            }

            // Materialized so that the diff input and the uninstall loop walk the same mods, and
            // uninstalling does not change the sequence being iterated.
            var materializedMods = installedMods
                .Where(mod => mod != null)
                .ToArray();

            var projectIdsToRemove = new HashSet<int>(
                ModpackUpdateModDiff.GetProjectIdsToRemove(
                    _installedPackFileIdByProjectId,
                    newFileIdByProjectId,
                    materializedMods.Select(mod => new InstalledModState(mod.ModID, mod.InstalledFile?.Id, mod.GetIsEnabled()))));

            foreach (var mod in materializedMods.Where(mod => projectIdsToRemove.Contains(mod.ModID)))
            {
                mod.Uninstall(true, false, false, false);
            }
        }

        /// <summary>
        /// Reads the manifest of the installed version, records its file IDs by project ID
        /// and returns the installed mods. Without a manifest the mods folder is cleared
        /// and null is returned.
        /// </summary>
        private async Task<IEnumerable<AddonInstance>> ReadInstalledPackProjectsAsync()
        {
            // Built before extraction, so the manifest it reads belongs to the version currently
            // installed.
            var installerProvider = ModpackInstallerProvider.GetProvider(this, _minecraftInstance, _minecraftInstance.InstallDirectory,
                null, _addonInstance, ModpackInstallOptions.Update);

            var manifestResources = installerProvider.GetManifestResources();
            if (manifestResources == null)
            {
                Logger.Warn("No manifest found for the installed version, clearing the mods folder.");

                SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CleanupMods, "Cleaning up mods...");
                // Without a manifest there is no record of which mods came from the pack, so the
                // whole mods folder is removed.
                await DeleteFolderAsync(_minecraftInstance.ModsDirectory, reportsStatus: ProgressReportType.Always);

                return null;
            }

            _installedPackFileIdByProjectId = new Dictionary<int, PackModState>();
            foreach (var resource in manifestResources)
            {
                _installedPackFileIdByProjectId[resource.ProjectID] = PackModState.From(resource);
            }

            // ToArray takes a snapshot, so later uninstalls do not alter the returned sequence.
            return _minecraftInstance.InstalledMods.ToArray();
        }

        /// <summary>
        /// Override paths are resolved relative to InstallPath. A non-null but empty list deletes
        /// nothing and skips the folder removal.
        /// </summary>
        private async Task DeleteOverridesAsync()
        {
            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_DeletingOverrides, "Deleting overrides...");
            var overrides = _minecraftInstance.ModpackOverrides;
            if (overrides != null)
            {
                var filesToDelete = overrides.Select(p => new FileInfo(Path.Combine(_minecraftInstance.InstallPath, p))).ToArray();
                await DeleteFilesAsync(filesToDelete, null, null, false, ProgressReportType.Always);

                return;
            }

            // There isn't an accurate list of what should be deleted, so we'll just nuke config/scripts
            SetStatus("Removing configs...", "Removing configs...");
            // The configs and scripts folders are deleted wholesale only when no override list is
            // recorded.
            await DeleteFolderAsync(_minecraftInstance.ConfigsDirectory, reportsStatus: ProgressReportType.Always);

            SetStatus("Removing scripts...", "Removing scripts...");
            await DeleteFolderAsync(_minecraftInstance.ScriptsDirectory, reportsStatus: ProgressReportType.Always);
        }

        /// <summary>
        /// Copies the instance folder into the configured backup root before the profile is modified,
        /// as &lt;root&gt;/&lt;safe instance name&gt;_&lt;unix-seconds&gt;, then trims old backups.
        /// A copy that does not finish is removed again.
        /// </summary>
        private async Task BackupInstanceAsync()
        {
            var backupRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.BackupRoot,
                (string) null);

            if (!Directory.Exists(backupRoot))
            {
                // Creates the root if it does not exist, so the copy has a parent folder.
                Directory.CreateDirectory(backupRoot);
            }

            // The timestamp has one-second resolution. For example, an instance whose safe name is
            // Pack, backed up at 1000 seconds, goes to <root>/Pack_1000, so two backups in the
            // same second would target the same folder.
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var backupDir = new DirectoryInfo(Path.Combine(backupRoot, FileUtility.GetSafeFilename(_minecraftInstance.Name) + "_" + timestamp));

            Logger.Info("Copying instance to backups: " + _minecraftInstance.InstallDirectory.FullName + " -> " + backupDir.FullName);

            StatusTitle = Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_BackupMask.FormatWith(_minecraftInstance.Name);
            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_BackupMask.FormatWith(_minecraftInstance.Name), "Backing up modpack...");

            try
            {
                // The bare catch also covers cancellation. The partial copy is removed and then
                // the original exception is rethrown.
                await CopyFolderAsync(_minecraftInstance.InstallDirectory, backupDir, null, false, false, false, ProgressReportType.Always);
            }
            catch
            {
                await DiscardPartialBackupAsync(backupDir);
                throw;
            }

            // Trimming runs only after a copy has completed.
            await TrimBackupsAsync();
        }

        /// <summary>
        /// The copy failed or was aborted before it finished, so the folder holds a half copied
        /// instance rather than a restorable one. Failures while removing it are only logged.
        /// </summary>
        private async Task DiscardPartialBackupAsync(DirectoryInfo backupDir)
        {
            try
            {
                // Refresh is needed because DirectoryInfo caches Exists, and the copy may or may
                // not have created the folder.
                backupDir.Refresh();
                if (!backupDir.Exists)
                {
                    return;
                }

                Logger.Info("Backup did not finish, removing the partial copy at " + backupDir.FullName + ".");

                StatusTitle = Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CancellingInstall;
                SetStatus(Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingBackupFolder, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingBackupFolder);

                await DeleteFolderAsync(backupDir, null, true, null, ProgressReportType.Always, true);
            }
            catch (Exception cleanupException)
            {
                Logger.Warn(cleanupException, "Failed to remove the partial backup at " + backupDir.FullName + ".");
            }
        }

        /// <summary>
        /// Trims the instance's backups to the configured count (default 2).
        /// </summary>
        private async Task TrimBackupsAsync()
        {
            // A missing setting gives 2 and a value of 0 or less also gives 2; a setting of 5
            // keeps 5 backups.
            var maxBackups = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ProfileBackups, (int?) null) ?? kDefaultBackupsPerInstance;

            if (maxBackups <= 0)
            {
                maxBackups = kDefaultBackupsPerInstance;
            }

            try
            {
                // A failed trim is only logged, so it never fails the update.
                await _minecraftInstallTaskFactory.CreateTrimBackupsInstallTask(this, maxBackups, _minecraftInstance).RunImmediatelyAsync();
            }
            catch (Exception trimException)
            {
                Logger.Warn(trimException, "Failed to trim backups after the copy. Backups will not be trimmed this time.");
            }
        }

        private ProjectOperationContext BuildInstallRequest()
        {
            // The collection is keyed by the instance Guid string, and the project type follows
            // the same vanilla rule as the published events.
            return new ProjectOperationContext(
                OperationContext.OperationId,
                ProjectCollection.CreateForModpackInstance(_minecraftInstance.Guid.ToString()),
                _minecraftInstance.GameTypeID,
                _addonInstance.ModID,
                _fileId,
                ProjectOperationType.Update,
                _minecraftInstance.IsVanilla ? ProjectType.VanillaModpack : ProjectType.Modpack,
                _minecraftInstance.Name,
                _minecraftInstance.ProfileImagePath,
                _minecraftInstance.Author);
        }
    }
}
