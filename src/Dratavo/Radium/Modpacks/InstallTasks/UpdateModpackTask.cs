/*
 * Updates an installed modpack to a chosen project file and rolls back to a backup if the update
 * does not succeed. OnRunAsync runs fixed steps in order, with a cancellation check between each.
 * It checks that no files are locked, backs up the folder and instance record, and removes
 * installed projects. It then downloads, verifies and unzips the new archive, installs the
 * projects listed in the manifest through a child task, and copies the overrides. Fields set by
 * earlier steps (_backupDirectory, _hasBackup, _source, _tempFolder, _manifest) are read by later
 * steps and by OnCompletedAsync. OnCompletedAsync either restores the backup and reports failure
 * or removal, or reports success and deletes the backup.
 */
using Autofac;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Collection;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Events.Projects.Operation;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Projects.Processing;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks;
using Dratavo.Radium.Modpacks.Models;
using Dratavo.Radium.Mods;
using Dratavo.Radium.Settings.System;
using Dratavo.Radium.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
    /// <summary>
    /// Install task whose work happens in OnRunAsync. Success or failure handling, including
    /// rollback, happens afterwards in OnCompletedAsync, which reads the state the run left behind.
    /// </summary>
    public class UpdateModpackTask : BaseInstallTask, IDisposable
    {
        /// <summary>
        /// The delegate's parameters match the last two constructor parameters, so a container that
        /// resolves delegate factories supplies every service and the caller passes only the
        /// instance and the target file id.
        /// </summary>
        public delegate UpdateModpackTask Factory(ModpackInstance modpackInstance, int fileId);

        private readonly ILogger _logger;
        private readonly IModpackTaskFactory _modpackInstallTaskFactory;
        private readonly IProjectRepository _projectRepository;
        private readonly IGameSpecificationsService _gameSpecificationsService;
        private readonly IOperationRepository _operationRepository;
        private readonly IEventBusService _eventBusService;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IModSettingsService _modSettingsService;
        private readonly IInstalledModService _installedModService;        
        private readonly IModFileVerificationService _modFileVerificationService;
        private readonly IFileDownloadService _fileDownloadService;
        private readonly IModelMapper _modelMapper;
        private readonly IProjectUpdateService _projectUpdateService;
        private readonly IInstalledProjectEventProcessor _installedProjectEventProcessor;

        /// <summary>
        /// Assigned before the backup copy starts, so it can be non-null while _hasBackup is still
        /// false. TryToRollback uses that combination to detect a partial backup.
        /// </summary>
        private DirectoryInfo _backupDirectory = null;
        private ModpackInstance _modpackInstance;
        /// <summary>
        /// Snapshot of the instance record taken before any change. RestorePreviousInstance writes
        /// it back during rollback.
        /// </summary>
        private ModpackInstance _previousInstance;
        /// <summary>
        /// Set only after the whole install folder has been copied, so rollback restores files only
        /// from a complete backup.
        /// </summary>
        private bool _hasBackup;
        private int _fileId = 0;
        /// <summary>
        /// Downloaded archive in a temp location. It is removed only by Dispose, not by
        /// DoCleanupAsync.
        /// </summary>
        private FileInfo _source = null;
        private DirectoryInfo _tempFolder = null;
        /// <summary>
        /// Loaded while building the install list and read again when applying overrides, so
        /// projects must be installed before overrides are copied.
        /// </summary>
        private ModpackInstanceManifestModel _manifest = null;

        /// <summary>
        /// The progress id passed to the base class is the instance Id as a string. That same
        /// string is the key OnCompletedAsync deletes from the operation repository. A null
        /// instance fails here, before any field is set.
        /// </summary>
        public UpdateModpackTask(ILogger logger,
            IModpackTaskFactory modpackInstallTaskFactory,
            IProjectRepository projectRepository,
            IGameSpecificationsService gameSpecificationsService,
            IOperationRepository operationRepository,
            IEventBusService eventBusService,
            IModpackInstanceRepository modpackInstanceRepository,
            IModSettingsService modSettingsService,
            IInstalledModService installedModService,
            IModFileVerificationService modFileVerificationService,
            IFileDownloadService fileDownloadService,
            IModelMapper modelMapper,
            IProjectUpdateService projectUpdateService,
            IInstalledProjectEventProcessor installedProjectEventProcessor,
            ModpackInstance modpackInstance,
            int fileId)
            : base(progressId: modpackInstance.Id.ToString())
        {
            _logger = logger;
            _modpackInstallTaskFactory = modpackInstallTaskFactory;
            _projectRepository = projectRepository;
            _gameSpecificationsService = gameSpecificationsService;
            _operationRepository = operationRepository;
            _eventBusService = eventBusService;
            _modpackInstanceRepository = modpackInstanceRepository;
            _modSettingsService = modSettingsService;
            _installedModService = installedModService;
            _modFileVerificationService = modFileVerificationService;
            _fileDownloadService = fileDownloadService;
            _modelMapper = modelMapper;
            _projectUpdateService = projectUpdateService;
            _installedProjectEventProcessor = installedProjectEventProcessor;
            _modpackInstance = modpackInstance;
            _fileId = fileId;
        }

        /// <summary>
        /// Runs every update step and returns the updated instance. Any exception leaves the work
        /// done so far in place for OnCompletedAsync to roll back.
        /// </summary>
        protected override async Task<object> OnRunAsync()
        {
            //Add operation item here so other tasks depending on this one can see it.
            _operationRepository.Add(OperationContext.OperationId, OperationContext);

            try
            {
                // Progress values rise 0, 15, 30, 45, 60, 75, 90 across the steps. Each call also
                // republishes the in-progress status item.
                await PublishProgressEventAsync(0, "updating...", $"Starting modpack '{_modpackInstance.Name}' update.");

                //Make sure that none of the files are already in use.
                if (FolderUtility.AreAnyFilesLockedRecursive(_modpackInstance.InstallDirectory))
                {
                    // Thrown before the backup exists. Rollback then finds _hasBackup false and
                    // _backupDirectory null, and leaves the install folder untouched.
                    throw new InstallTaskFailedException(
                        inner: new IOException(),
                        code: ModpackInstallCode.FilesLocked,
                        message: "Cannot update, files are already in use. Please exit any applications that may be using the files in this profile folder.");
                }

                // Find target file
                ProjectFile file = GetAddOnfile();

                //Check if we should keep going
                CheckCancellation();

                // The backup must finish before mods are deleted, or a failure later on would have
                // nothing to restore.
                await PublishProgressEventAsync(15, "updating...", "Backup existing modpack...");
                await BackupModpackInstanceAsync();

                //Check if we should keep going
                CheckCancellation();

                await PublishProgressEventAsync(30, "deleting...", "Delete installed mods...");
                await DeleteInstalledModsAsync();

                //Check if we should keep going
                CheckCancellation();

                await PublishProgressEventAsync(45, "downloading...", "Downloading zip flie...");
                // Download and verification happen only after the old mods are gone. A failed hash
                // check still relies on rollback to bring them back.
                await DownloadFileAsync(file);
                VerifyFile(file);

                //Check if we should keep going
                CheckCancellation();

                await PublishProgressEventAsync(60, "unzipping...", "Unzipping flie...");
                await UnzipFileAsync();
                // Runs after unzipping, so the instance record points at the new file before
                // projects are installed.
                await SetModpackInstalledFileAsync(file);

                //Check if we should keep going
                CheckCancellation();

                await PublishProgressEventAsync(75, "installing...", "Install new mods...");
                // Reads the manifest from the extracted archive. It must follow UnzipFileAsync.
                await InstallProjectsToModpackAsync();

                //Check if we should keep going
                CheckCancellation();

                await PublishProgressEventAsync(90, "installing...", "Apply Overrides...");
                await ApplyManifestOverridesAsync();

                // The repository is saved only after every step succeeds. On failure,
                // RestorePreviousInstance replaces the in-memory record and saves it instead.
                _modpackInstanceRepository.SaveToDisk();

                return _modpackInstance;
            }
            catch (Exception ex) when (ex is NotEnoughSpaceOnDiskException || ex is InstallTaskFailedException || ex is OperationCanceledException)
            {
                // Only these three exception types are logged here. Others, such as the plain
                // Exception from GetAddOnfile or VerifyFile, propagate without this log. All of
                // them still reach the finally block.
                _logger.Error("An error occurred while updating modpack");
                throw;
            }
            finally
            {
                // Runs on every outcome, so the extracted temp folder is removed even after a
                // failure or cancellation.
                await DoCleanupAsync();
            }
        }

        /// <summary>
        /// Any reason other than Successful triggers a rollback. Every such reason ends with a
        /// Removed status and a completion event reported as Removed. Only Error also reports the
        /// failure itself.
        /// </summary>
        protected override async Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            if (_modpackInstance != null)
            {
                // Removes the operation entry under the instance id, for every completion reason.
                _operationRepository.Delete(_modpackInstance.Id.ToString());
            }

            if (args.Reason != OperationCompletionReason.Successful)
            {
                // Rollback runs before any events are published. If it throws, TryToRollback has
                // already reported the error, and the events below are skipped.
                await TryToRollback();

                if (args.Reason == OperationCompletionReason.Error)
                {
                    // Only the Error reason gets an Error status and a failure event. Cancellation
                    // and other reasons go straight to the Removed status.
                    await _eventBusService.Publish(new Domain.Events.Operation.ProjectOperationChangedEvent(new ProjectOperationItem(OperationContext.OperationId, (int)_modpackInstance.GameId, _modpackInstance.ProjectId, _modpackInstance.FileId, _modpackInstance.Name, ProjectOperationStatus.Error, _modpackInstance.Authors.FirstOrDefault()?.Name, _modpackInstance.ProfileImagePath, _modpackInstance.Id.ToString(), ProjectType.Modpack, null, false, ProjectOperationType.Update)));
                    await _eventBusService.Publish(new ModpackInstallationFailedEvent($"Failed to update modpack {_modpackInstance}"));
                }

                await _eventBusService.Publish(new Domain.Events.Operation.ProjectOperationChangedEvent(new ProjectOperationItem(OperationContext.OperationId, (int)_modpackInstance.GameId, _modpackInstance.ProjectId, _modpackInstance.FileId, _modpackInstance.Name, ProjectOperationStatus.Removed, _modpackInstance.Authors.FirstOrDefault()?.Name, _modpackInstance.ProfileImagePath, _modpackInstance.Id.ToString(), ProjectType.Modpack, null, false, ProjectOperationType.Update)));

                await ProjectOperationCompletedEvent(OperationCompletionReason.Removed);
            }

            if (args.Reason == OperationCompletionReason.Successful)
            {
                // Success publishes a Completed status and then an installed event carrying the
                // requested file id.
                await _eventBusService.Publish(new Domain.Events.Operation.ProjectOperationChangedEvent(new ProjectOperationItem(OperationContext.OperationId, (int)_modpackInstance.GameId, _modpackInstance.ProjectId, _modpackInstance.FileId, _modpackInstance.Name, ProjectOperationStatus.Completed, _modpackInstance.Authors.FirstOrDefault()?.Name, _modpackInstance.ProfileImagePath, _modpackInstance.Id.ToString(), ProjectType.Modpack, null, false, ProjectOperationType.Update)));
                await _eventBusService.Publish(new ModpackInstalledEvent((int)_modpackInstance.GameId, OperationContext.OperationId, _modpackInstance.Id.ToString(), _modpackInstance.ProjectId, _fileId, _modpackInstance.Name, _modpackInstance.ProfileImagePath));

                // The backup is kept only until success is confirmed. On failure, rollback decides
                // what happens to it.
                if (_backupDirectory != null)
                {
                    await DeleteFolderAsync(_backupDirectory);
                }
            }
        }

        /// <summary>
        /// Looks up the requested file of the modpack's project. A missing file fails the task
        /// before anything is changed.
        /// </summary>
        private ProjectFile GetAddOnfile()
        {
            ProjectFile file = _projectRepository.GetAddonFileById(_modpackInstance.ProjectId, _fileId);
            if (file == null)
            {
                // A plain Exception, so the filtered catch in OnRunAsync does not log it, but the
                // task still fails.
                throw new Exception($"ModpackInstallTask - Unable to get file: AddonId: {_modpackInstance.ProjectId}, FileID: {_fileId}");
            }

            _logger.Info($"Installing file - FileId: {file.Id}, FileName: {file.FileName}, DownloadURL: {file.DownloadUrl}");
            return file;
        }

        /// <summary>
        /// Puts the snapshot back under the same instance id and persists it immediately, so the
        /// saved record matches the restored files.
        /// </summary>
        private void RestorePreviousInstance()
        {
            _modpackInstanceRepository.ReplaceModpack(_modpackInstance.Id, _previousInstance);
            _modpackInstanceRepository.SaveToDisk();
        }

        private async Task BackupModpackInstanceAsync()
        {
            // The snapshot is taken before mods are removed or the file is changed, so it holds
            // the pre-update state.
            _previousInstance = new ModpackInstance(_modpackInstance);
            _modpackInstance.CopyProperties(_previousInstance);

            string defaultContentFolderName = _gameSpecificationsService.GetGameSpecifications(_modpackInstance.GameId).DefaultContentFolderName;
            string basepath = Path.Combine(_modSettingsService.GetAppContentPath(), defaultContentFolderName, "modpacks", "backups");
            // The backup path is content path, then the game's default content folder, then
            // "modpacks/backups", then a filesystem-safe instance name. NextAvailableFolderName
            // returns a name not already taken, so an earlier backup is not overwritten.
            _backupDirectory = new DirectoryInfo(FolderUtility.NextAvailableFolderName(Path.Combine(basepath, FileUtility.GetSafeFilename(_modpackInstance.Name))));
            await CopyFolderAsync(_modpackInstance.InstallDirectory, _backupDirectory);

            // Set only after CopyFolderAsync completes. Refresh updates the cached Exists value,
            // which RollbackAsync checks later.
            _hasBackup = true;
            _backupDirectory.Refresh();
        }

        /// <summary>
        /// For each installed project, it deletes the files, drops the record from the instance and
        /// publishes an uninstalled event. The new file's projects are reinstalled later from the
        /// manifest.
        /// </summary>
        private async Task DeleteInstalledModsAsync()
        {
            // Delete Mod Files
            foreach (ProjectInstance installedMod in _modpackInstance.InstalledProjects)
            {
                _installedModService.DeleteProjectFiles(_modpackInstance, installedMod);
                _modpackInstance.RemoveInstalledProject(installedMod);
                await _eventBusService.Publish(new ProjectUninstalledEvent(installedMod, _modpackInstance.Id.ToString(), InstanceType.Modpack));
            }
        }

        private async Task DownloadFileAsync(ProjectFile file)
        {
            Uri source = new Uri(file.DownloadUrl);
            // Creates fresh temp names for the archive and the extraction folder. Both are read by
            // later steps, DoCleanupAsync and Dispose.
            string tempFile = Utility.GetNextTempfile(".cfmodpack");
            _source = new FileInfo(tempFile);
            _tempFolder = new DirectoryInfo(Utility.GetNextTempFolder());
            // The operation context and request headers go with the download. The file lands at
            // _source.
            await _fileDownloadService.DownloadAsync(source, _source.FullName, OperationContext, CfCore.AkHeaders());
        }

        private void VerifyFile(ProjectFile file)
        {
            // A null file gives null hashes. Only a Failed status stops the update; any other
            // status lets it continue.
            if (_modFileVerificationService.VerifyFile(_source.FullName, new FileHashes(file?.Hashes)) == VerificationStatus.Failed)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Extracts the downloaded archive into _tempFolder. On failure it logs and rethrows so the
        /// task still fails.
        /// </summary>
        private async Task UnzipFileAsync()
        {
            try
            {
                await UnzipAsync(_source, _tempFolder);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to unzip file");
                throw;
            }
        }

        /// <summary>
        /// Records the new file on the instance, then tells the event processor which file is the
        /// latest release. A missing project or no matching file only skips that notice, and the
        /// update carries on.
        /// </summary>
        private async Task SetModpackInstalledFileAsync(ProjectFile file)
        {
            //Sets the modpack file
            _modpackInstance.SetFile(file);
            //Update to latest version if an update is suggested
            Project dratavoProject = await _projectRepository.GetProjectByIdAsync(_modpackInstance.ProjectId);
            if (dratavoProject == null)
            {
                _logger.Error($"Modpack Project {_modpackInstance.ProjectId} could not be found");
                return;
            }

            // Release builds only. There is no game version filter, no blacklisted files, default
            // versions only, not a development project, and any mod loader.
            ProjectFile latestProjectFile = _projectUpdateService.GetLatestModFile(dratavoProject, ProjectFileReleaseType.Release, gameVersion: null, blacklisted: false, defaultVersionsOnly: true, developmentProject: false, modpackFileId: null, minecraftModLoaderType: ModLoaderType.Any);
            if (latestProjectFile == null)
            {
                return;
            }

            _installedProjectEventProcessor.LatestFileChanged(_modpackInstance, latestProjectFile);
        }

        private async Task InstallProjectsToModpackAsync()
        {
            try
            {
                // Also stores _manifest, which ApplyManifestOverridesAsync needs later.
                ProjectToIntallInfo[] manifestFiles = GetFilesFromManifest();

                // The child task gets this task as its parent and the same operation id.
                // RunChildAsync is awaited, so all projects are installed before overrides are
                // copied.
                IInstallTask childTask = _modpackInstallTaskFactory.CreateInstallProjectsToModpackTask(this, OperationContext.OperationId, _modpackInstance, manifestFiles);
                await RunChildAsync(childTask);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to install projects to modpack");
                throw;
            }
        }

        private ProjectToIntallInfo[] GetFilesFromManifest()
        {
            // The manifest must sit at the root of the extracted archive as manifest.json.
            string manifestPath = Path.Combine(_tempFolder.FullName, "manifest.json");
            _manifest = Manifest.LoadFile<ModpackInstanceManifestModel>(manifestPath);
            return _modelMapper.Map<ProjectToIntallInfo[]>(_manifest.Files);
        }

        private async Task ApplyManifestOverridesAsync()
        {
            try
            {
                // A blank Overrides value means there is nothing to copy, so the step ends without
                // error.
                if (string.IsNullOrWhiteSpace(_manifest.Overrides))
                {
                    _logger.Info("Overrides specified in manifest but no folder exists in archive...skipping");
                    return;
                }

                // The overrides folder is resolved inside the extracted archive, not the install
                // folder.
                DirectoryInfo overridesDirectory = _manifest.GetOverridesDirectory(_tempFolder);

                if (overridesDirectory.Exists)
                {
                    // Overrides are copied over the installed projects, so their files replace any
                    // with the same relative path.
                    await CopyFolderAsync(overridesDirectory, _modpackInstance.InstallDirectory, Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CopyingOverrideMask, true, false, true);

                    List<string> overrideAssets = new List<string>();
                    foreach (DirectoryInfo topDir in overridesDirectory.EnumerateDirectories("*", SearchOption.TopDirectoryOnly))
                    {
                        IEnumerable<string> filepaths = topDir.EnumerateFiles("*", SearchOption.AllDirectories).Select(p => p.GetRelativePath(overridesDirectory));
                        overrideAssets.AddRange(filepaths);
                    }

                    // The copied overrides are removed from the temp folder. The rest is deleted
                    // by DoCleanupAsync.
                    await DeleteFolderAsync(overridesDirectory, null, false, false);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot unpack manifest items");
                throw;
            }
        }

        /// <summary>
        /// Returns early when the download step never created a temp folder or the folder is
        /// already gone. The progress reset to 0 is published only when there is something to
        /// delete.
        /// </summary>
        private async Task DoCleanupAsync()
        {
            if (_tempFolder == null || !Directory.Exists(_tempFolder.FullName))
            {
                return;
            }

            await PublishProgressEventAsync(0, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTempFolder, "Deleting temp folder...");
            await DeleteFolderAsync(_tempFolder);
        }

        /// <summary>
        /// There are three cases. A complete backup is restored. A partial backup, where the
        /// directory is assigned but _hasBackup is false, is just deleted. No backup means nothing
        /// happens.
        /// </summary>
        private async Task TryToRollback()
        {
            try
            {
                if (_hasBackup)
                {
                    // RollbackAsync either returns true or throws, so the backup is deleted here
                    // only after a full restore.
                    var result = await RollbackAsync();
                    if (result)
                    {
                        await DeleteFolderAsync(_backupDirectory);
                    }
                }
                else if (_backupDirectory != null)
                {
                    await DeleteFolderAsync(_backupDirectory);
                }
            }
            catch (Exception ex)
            {
                // A failed rollback is logged and reported as an error with a failure event, then
                // rethrown. OnCompletedAsync therefore stops before publishing its own events.
                this._logger.Error(ex);
                await _eventBusService.Publish(new Domain.Events.Operation.ProjectOperationChangedEvent(new ProjectOperationItem(OperationContext.OperationId, (int)_modpackInstance.GameId, _modpackInstance.ProjectId, _modpackInstance.FileId, _modpackInstance.Name, ProjectOperationStatus.Error, _modpackInstance.Authors.FirstOrDefault()?.Name, _modpackInstance.ProfileImagePath, _modpackInstance.Id.ToString(), ProjectType.Modpack, null, false, ProjectOperationType.Update)));
                await _eventBusService.Publish(new ModpackInstallationFailedEvent("Failed to rollback update", _modpackInstance.ProjectId));
                throw;
            }
        }

        private async Task<bool> RollbackAsync()
        {
            try
            {
                // Retries the lock check with 5 second spacing. If the retry helper gives up with
                // an AggregateException, rollback is abandoned as an IOException before anything
                // is deleted.
                Retry.Do(() => FolderUtility.AreAnyFilesLockedRecursive(_modpackInstance.InstallDirectory), TimeSpan.FromSeconds(5), "ModpackUpdateInstallTask.Rollback -> FolerUtility.AreAnyFilesLockedRecursive", 4);
            }
            catch (AggregateException)
            {
                _logger.Warn("Could not acquire folder lock... aborting");
                throw new IOException();
            }

            await PublishProgressEventAsync(0, Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_RemovingUpdate, "Removing Update...");
            // Deletes the whole install folder, including anything partly installed by the update,
            // before the backup is copied back.
            await DeleteFolderAsync(_modpackInstance.InstallDirectory, null, true, null, null, true);


            await PublishProgressEventAsync(100, Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_RestoringBackup, "Restoring Backup...");
            // Files are restored first, then the instance record, so both describe the state
            // before the update.
            await CopyFolderAsync(_backupDirectory, _modpackInstance.InstallDirectory, null, true, true);
            RestorePreviousInstance();

            // Exists comes from the value cached when the backup was refreshed after copying.
            if (_backupDirectory.Exists)
            {
                await DeleteFolderAsync(_backupDirectory);
            }
            return true;
        }

        /// <summary>
        /// Publishes the completion event for this operation, using the instance's current
        /// identity, file and author.
        /// </summary>
        public async Task ProjectOperationCompletedEvent(OperationCompletionReason reason)
        {
            await _eventBusService.Publish(new ProjectOperationCompletedEvent(new ProjectOperationContext(OperationContext.OperationId, new ProjectCollection(_modpackInstance.Id.ToString(), InstanceType.Modpack), (int)_modpackInstance.GameId, _modpackInstance.ProjectId, _modpackInstance.FileId, ProjectOperationType.Update, ProjectType.Modpack, _modpackInstance.Name, _modpackInstance.ProfileImagePath, _modpackInstance.Authors.FirstOrDefault()?.Name), reason));
        }

        /// <summary>
        /// Publishes two events for each step. The first is an InProgress status item; the second
        /// is a progress event with the localized status, message and percentage.
        /// </summary>
        private async Task PublishProgressEventAsync(int progress, string status, string message)
        {
            await _eventBusService.Publish(new Domain.Events.Operation.ProjectOperationChangedEvent(new ProjectOperationItem(OperationContext.OperationId, (int)_modpackInstance.GameId, _modpackInstance.ProjectId, _modpackInstance.FileId, _modpackInstance.Name, ProjectOperationStatus.InProgress, _modpackInstance.Authors.FirstOrDefault()?.Name, _modpackInstance.ProfileImagePath, _modpackInstance.Id.ToString(), ProjectType.Modpack, null, false, ProjectOperationType.Update)));
            await _eventBusService.Publish(new ProjectOperationProgressEvent(new ProjectOperationContext(OperationContext.OperationId, new ProjectCollection(_modpackInstance.Id.ToString(), InstanceType.Modpack), (int)_modpackInstance.GameId, _modpackInstance.ProjectId, _modpackInstance.FileId, ProjectOperationType.Update, ProjectType.Modpack, _modpackInstance.Name, _modpackInstance.ProfileImagePath, _modpackInstance.Authors.FirstOrDefault()?.Name), status, message, progress));
        }

        /// <summary>
        /// Removes the downloaded archive and any remaining temp folder. FileInfo.Delete does
        /// nothing when the file does not exist.
        /// </summary>
        public void Dispose()
        {
            _source?.Delete();
            if (_tempFolder != null && Directory.Exists(_tempFolder.FullName))
            {
                // Deletes recursively, because the temp folder may still hold the extracted
                // archive.
                _tempFolder.Delete(true);
            }
        }
    }
}
