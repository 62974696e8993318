/*
 * Installs a downloaded modpack file as a new modpack instance. Construction looks up the project,
 * picks a folder under the app content path, creates and registers the instance, and publishes a
 * pending operation. Running downloads the archive to a temp file, checks its hashes, unzips it,
 * reads manifest.json to run a child task that installs the listed projects, copies the manifest's
 * overrides into the instance and saves the instance repository, deleting the temp folder in every
 * outcome. Completion removes the operation record, deletes the instance on outcomes other than
 * success or cancellation, and publishes result events. Fields set by earlier steps (_file,
 * _instance, _tempFolder, _manifest) are read by later ones, so the step order in OnRunAsync
 * matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Dratavo.FenlaLia.Localization;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Common.Sentry;
using Dratavo.Domain.Collection;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.Events.Projects.Operation;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Exceptions;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.Delete;
using Dratavo.Radium.Modpacks.Models;
using Dratavo.Radium.Mods;
using Dratavo.Radium.Settings.System;
using Dratavo.Radium.Utilities;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
    public class InstallModpackTask : BaseInstallTask
    {
        /// <summary>
        /// Signature for building the task from the three run-specific values; the service
        /// parameters of the constructor are not part of it.
        /// </summary>
        public delegate InstallModpackTask Factory(int projectId, int fileId, string operationId);

        private readonly ILogger _logger;
        private readonly ISentryService _sentryService;
        private readonly IModpackTaskFactory _modpackInstallTaskFactory;
        private readonly IModpacksDeletionService _modpacksDeletionService;
        private readonly IModelMapper _modelMapper;
        private readonly IProjectRepository _projectRepository;
        private readonly IModFileVerificationService _modFileVerificationService;
        private readonly IOperationRepository _operationRepository;
        private readonly IEventBusService _eventBusService;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IFileDownloadService _fileDownloadService;
        private readonly IProjectUpdateService _projectUpdateService;
        private readonly IFileSystemService _fileSystemService;
        private readonly IModSettingsService _modSettingsService;
        private readonly IPathExService _pathExService;
        private readonly IGameSpecificationsService _gameSpecificationsService;

        /// <summary>
        /// Temp file the archive is downloaded to; set at the start of OnRunAsync.
        /// </summary>
        private FileInfo _source;
        /// <summary>
        /// Folder the archive is unpacked into; SetTempFolder may replace it with its single
        /// subfolder, and DoCleanupAsync deletes the folder it points to at the end.
        /// </summary>
        private DirectoryInfo _tempFolder;
        /// <summary>
        /// Created during construction, which throws instead of leaving it null, and registered in
        /// the repository before any download starts.
        /// </summary>
        private ModpackInstance _instance;
        /// <summary>
        /// Parsed manifest.json, set by GetFilesFromManifest and read by
        /// ApplyManifestOverridesAsync, so projects must be installed before overrides are applied.
        /// </summary>
        private ModpackInstanceManifestModel _manifest;
        private int _fileId;
        private int _projectId;
        /// <summary>
        /// Set only when both ids are positive; OnRunAsync reads its DownloadUrl and VerifyFile its
        /// Hashes.
        /// </summary>
        private ProjectFile _file;

        /// <summary>
        /// Passes null and the operation id to the base task, stores the services and ids, then
        /// Initialize creates the instance and publishes the pending operation, so construction
        /// itself throws if the project or file cannot be fetched.
        /// </summary>
        public InstallModpackTask(
            ILogger logger,
            ISentryService sentryService,
            IModpackTaskFactory modpackInstallTaskFactory,
            IModpacksDeletionService modpacksDeletionService,
            IModelMapper modelMapper,
            IProjectRepository projectRepository,
            IModFileVerificationService modFileVerificationService,
            IOperationRepository operationRepository,
            IEventBusService eventBusService,
            IModpackInstanceRepository modpackInstanceRepository,
            IFileDownloadService fileDownloadService,
            IProjectUpdateService projectUpdateService,
            IFileSystemService fileSystemService,
            IModSettingsService modSettingsService,
            IPathExService pathExService,
            IGameSpecificationsService gameSpecificationsService,
            int projectId,
            int fileId,
            string operationId
            )
            : base(null, operationId)
        {
            this._logger = logger;
            this._sentryService = sentryService;
            this._tempFolder = new DirectoryInfo(Utility.GetNextTempFolder());
            this._modpackInstallTaskFactory = modpackInstallTaskFactory;
            this._modpacksDeletionService = modpacksDeletionService;
            this._modelMapper = modelMapper;
            this._projectRepository = projectRepository;
            this._modFileVerificationService = modFileVerificationService;
            this._operationRepository = operationRepository;
            this._eventBusService = eventBusService;
            this._modpackInstanceRepository = modpackInstanceRepository;
            this._fileDownloadService = fileDownloadService;
            this._projectUpdateService = projectUpdateService;
            this._fileSystemService = fileSystemService;
            this._modSettingsService = modSettingsService;
            this._pathExService = pathExService;
            this._gameSpecificationsService = gameSpecificationsService;

            // The ids must be stored before Initialize, which reads them to fetch the project and
            // file.
            this._projectId = projectId;
            this._fileId = fileId;
            this.Initialize();
        }

        /// <summary>
        /// Returns the created instance on success; every failure leaves as an
        /// InstallTaskFailedException or one of the passed-through types in the first catch.
        /// </summary>
        protected override async Task<object> OnRunAsync()
        {
            // Stays null unless every step below completes.
            var instance = null as object;

            try
            {
                // The Uri constructor throws on a URL that is not absolute, and a null _file
                // throws here too; both end in the GeneralFailure branch.
                var source = new Uri(_file.DownloadUrl);
                this._source = new FileInfo(Utility.GetNextTempfile(".cfmodpack"));
                this._tempFolder = new DirectoryInfo(Utility.GetNextTempFolder());

                await _fileDownloadService.DownloadAsync(
                    source,
                    this._source.FullName,
                    this.OperationContext,
                    CfCore.AkHeaders(),
                    1,
                    2);

                // The hash check runs on the downloaded archive before anything is extracted.
                this.VerifyFile(this._file);

                Logger.Info("Starting install modpack at " + this._source.FullName);

                this.SetStatus("Start unziping files");

                await this.UnzipFileAsync();

                // Must run after unzipping so that an archive wrapping everything in one top
                // folder still has manifest.json at the root read next.
                this.SetTempFolder();

                this.SetStatus("Start installing modpack files");
                // Last cancellation check before the child task that installs every project.
                this.CheckCancellation();

                await this.InstallProjectsToModpackAsync();

                await this.ApplyManifestOverridesAsync();

                // The repository is saved only once projects and overrides are in place.
                this._modpackInstanceRepository.SaveToDisk();

                instance = this._instance;
            }
            catch (Exception e) when (e is NotEnoughSpaceOnDiskException || e is InstallTaskFailedException || e is OperationCanceledException)
            {
                this._logger.Error("An error occured while installing modpack");
                throw;
            }
            catch (ModpackInstanceInstallException e)
            {
                throw new InstallTaskFailedException(
                    e.Message,
                    new ModpackInstanceInstallCompletedEventArgs(null, e.ModpackInstallCode, e.Message));
            }
            catch (Exception e)
            {
                this._sentryService.CaptureException(e);
                throw new InstallTaskFailedException(
                    e,
                    new ModpackInstanceInstallCompletedEventArgs(null, ModpackInstallCode.GeneralFailure, e.Message));
            }
            finally
            {
                // Runs on success, failure and cancellation alike.
                await this.DoCleanupAsync();
            }

            return instance;
        }

        /// <summary>
        /// Publishes the final operation status and, depending on the reason, a failure or
        /// installed event.
        /// </summary>
        protected override async Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            this._logger.Info("Finished installing modpack");

            if (this._instance != null)
            {
                // The operation was registered under the instance id in PublishProgressEvent, so
                // it is removed here for every outcome.
                this._operationRepository.Delete(this._instance.Id.ToString());
                // Reasons other than Successful or Cancelled delete the partly installed instance;
                // a cancelled install keeps its folder. A failed delete is only logged so the
                // events below are still published.
                if (args.Reason != OperationCompletionReason.Successful && args.Reason != OperationCompletionReason.Cancelled)
                {
                    try
                    {
                        await this._modpacksDeletionService.DeleteModpackAsync(this._instance.Id.ToString(), this.OperationContext.OperationId);
                    }
                    catch (Exception e)
                    {
                        this._logger.Warn(e, "Failed to delete modpack instance on completion");
                    }
                }
            }

            // A cancellation without an instance publishes no event at all.
            if (args.Reason == OperationCompletionReason.Cancelled && this._instance == null)
            {
                return;
            }

            // An error, or any outcome without an instance, publishes a Failed status, using 0 as
            // game id and null for the missing instance details.
            if (args.Reason == OperationCompletionReason.Error || this._instance == null)
            {
                await this._eventBusService.Publish(new ProjectOperationChangedEvent(new ProjectOperationItem(this.OperationContext.OperationId,
                    (int)(this._instance?.GameId ?? 0),
                    this._projectId,
                    this._fileId,
                    this._instance?.Name,
                    Dratavo.Domain.Projects.Operation.ProjectOperationStatus.Failed,
                    this._instance?.Authors.FirstOrDefault()?.Name,
                    this._instance?.ProfileImagePath,
                    this._instance?.Id.ToString(),
                    ProjectType.Modpack,
                    null,
                    false,
                    Dratavo.Domain.Projects.Operation.ProjectOperationType.Install)));
                // The failure reason is taken from the first ReasonException found in the
                // completion exception; when there is none, OperationErrorReason.General is
                // published instead.
                var exception = args?.Exception.GetFirstExceptionOfType<ReasonException>() as ReasonException;
                await this._eventBusService.Publish(new ModpackInstallationFailedEvent("Failed to install modpack", this._projectId, exception?.Reason ?? OperationErrorReason.General.ToString()));
            }
            else
            {
                // Only reached with an instance and a non-error reason: Cancelled maps to a
                // Cancelled status, any other reason to Completed.
                await this._eventBusService.Publish(new ProjectOperationChangedEvent(new ProjectOperationItem(
                    this.OperationContext.OperationId,
                    (int)this._instance.GameId,
                    this._projectId,
                    this._fileId,
                    this._instance?.Name,
                    args.Reason == OperationCompletionReason.Cancelled ? Dratavo.Domain.Projects.Operation.ProjectOperationStatus.Cancelled : Dratavo.Domain.Projects.Operation.ProjectOperationStatus.Completed,
                    this._instance?.Authors.FirstOrDefault()?.Name,
                    this._instance?.ProfileImagePath,
                    this._instance?.Id.ToString(),
                    ProjectType.Modpack,
                    null,
                    false,
                    Dratavo.Domain.Projects.Operation.ProjectOperationType.Install)));

                // Only a successful run also announces the installed modpack.
                if (args.Reason == OperationCompletionReason.Successful)
                {
                    await this._eventBusService.Publish(new ModpackInstalledEvent(
                        (int)this._instance.GameId,
                        this.OperationContext.OperationId,
                        this._instance.Id.ToString(),
                        this._instance.ProjectId,
                        this._fileId,
                        this._instance.Name,
                        this._instance.ProfileImagePath));
                }

            }
        }

        /// <summary>
        /// Called from the constructor; the instance must exist before the pending events, which
        /// read its id, game and name.
        /// </summary>
        private void Initialize()
        {
            this.CreateModpackInstance();
            this.PublishProgressEvent();
        }

        /// <summary>
        /// Extracts the downloaded archive into the temp folder through the base task, logging
        /// failures and rethrowing them so OnRunAsync maps them.
        /// </summary>
        private async Task UnzipFileAsync()
        {
            try
            {
                await this.UnzipAsync(this._source, this._tempFolder, null, 1);
            }
            catch (Exception e)
            {
                this._logger.Error(e, "Failed to unzip file");
                throw;
            }
        }

        /// <summary>
        /// Builds hashes from the file's Hashes (null when file is null) and checks the downloaded
        /// archive against them; only a Failed status aborts, and the thrown exception ends in the
        /// GeneralFailure branch.
        /// </summary>
        private void VerifyFile(ProjectFile file)
        {
            var hashableFileInfo = new FileHashes(file?.Hashes);
            var status = this._modFileVerificationService.VerifyFile(this._source.FullName, hashableFileInfo);
            if (status == VerificationStatus.Failed)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// If the extracted root holds no files and exactly one folder besides __MACOSX, that
        /// folder becomes the root. Example: an archive with only Pack/ and __MACOSX/ makes Pack
        /// the root; one with manifest.json at the top level is left unchanged.
        /// </summary>
        private void SetTempFolder()
        {
            var files = this._tempFolder.GetFiles();
            var dirEx = _tempFolder.GetDirectories().Where(dir => dir.Name != "__MACOSX").ToArray().AsEnumerable();
            var dirs = dirEx.ToArray();
            if (files.Length == 0 && dirs.Length == 1)
            {
                this._tempFolder = dirs[0];
            }
        }

        /// <summary>
        /// Reads the manifest, then runs a child task built by the factory that installs the mapped
        /// entries into the instance, awaiting it as part of this operation; failures are logged
        /// and rethrown.
        /// </summary>
        private async Task InstallProjectsToModpackAsync()
        {
            try
            {
                var filesToInstall = this.GetFilesFromManifest();
                var installProjectTask = this._modpackInstallTaskFactory.CreateInstallProjectsToModpackTask(this, this.OperationContext.OperationId, this._instance, filesToInstall);
                await this.RunChildAsync(installProjectTask);
            }
            catch (Exception e)
            {
                this._logger.Error(e, "Failed to install projects to modpack");
                throw;
            }
        }

        /// <summary>
        /// Besides returning the mapped entries, stores the parsed manifest in _manifest for
        /// ApplyManifestOverridesAsync.
        /// </summary>
        private ProjectToIntallInfo[] GetFilesFromManifest()
        {
            var manifestFile = Path.Combine(_tempFolder.FullName, "manifest.json");
            this._manifest = Manifest.LoadFile<ModpackInstanceManifestModel>(manifestFile);
            return this._modelMapper.Map<ProjectToIntallInfo[]>(this._manifest.Files);
        }

        /// <summary>
        /// Fetches the project, forms the parent folder as app content path / the game's default
        /// content folder / modpacks, asks for an available folder named after the project inside
        /// it, then creates and registers the instance. A missing project throws before anything is
        /// created.
        /// </summary>
        private void CreateModpackInstance()
        {
            var project = _projectRepository.GetProjectById(_projectId, true, false);
            if (project == null)
            {
                _logger.Error($"Modpack Project {this._projectId} could not be found");
                throw new Exception($"Unable to get Modpack Project {this._projectId}");
            }
            var guid = Guid.NewGuid().ToString();
            var appContentFolderPath = this._modSettingsService.GetAppContentPath();
            var gameSpecDefaultContentFolderName = this._gameSpecificationsService.GetGameSpecifications((GameId)project.GameId).DefaultContentFolderName;
            var relativeModpackInstallDir = Path.Combine(appContentFolderPath, gameSpecDefaultContentFolderName, "modpacks");
            var installPath = this._pathExService.GetAvailableFolderPath(relativeModpackInstallDir, project.Name);
            this._instance = CreateModpack(project, guid, installPath);
            if (this._instance != null)
            {
                // Registered right away, so the instance is in the repository while its projects
                // install.
                this._modpackInstanceRepository.AddModpack(this._instance, true, true);
                Logger.Info("Profile created at " + this._instance.InstallPath);
            }
            else
            {
                // Deleting the folder is best effort; the ReasonException below is thrown whether
                // or not the delete succeeds.
                try
                {
                    this._fileSystemService.DeleteFolder(installPath, true);
                }
                catch (Exception e)
                {
                    this._logger.Error(e, "Failed to delete modpack instance at " + installPath, relativeModpackInstallDir);
                }

                throw new ReasonException(ModpackInstallCode.GeneralFailure.ToString(), "Failed to install modpack");
            }
        }

        /// <summary>
        /// A null path throws before anything else. The addon file is fetched only when both ids
        /// are positive, otherwise _file stays null. The id of the latest release file becomes
        /// latestFileId, or 0 when none is found. The install folder and its mods folder are
        /// created before the instance is returned.
        /// </summary>
        private ModpackInstance CreateModpack(Project project, string guid, string installPath)
        {
            if (installPath == null)
                throw new ReasonException(OperationErrorReason.General.ToString(), "Invalid instance folder name");

            if (this._projectId > 0 && this._fileId > 0)
            {
                this._file = this.GetAddOnfile();
            }

            var modpackProjectFile = this._projectUpdateService.GetLatestModFile(project, Dratavo.Domain.Projects.Files.ProjectFileReleaseType.Release, null, false, true, false, null, default(ModLoaderType));

            _logger.Info($"Creating modpack instance '{project.Name}' at: {installPath}. Game: {project.GameId}, Project Id: {_projectId}");
            var clientModpack = new ModpackInstance(
                guid,
                project.Name,
                project.Authors,
                null,
                null,
                project.DefaultAttachment?.ThumbnailUrl,
                installPath,
                (GameId)project.GameId,
                this._projectId,
                installedFile: _file, installedProjects: null, allowContentManagement: true, groupId: null,
                latestFileId: modpackProjectFile?.Id ?? 0);

            _fileSystemService.CreateFolderIfNotExist(clientModpack.InstallPath);
            _fileSystemService.CreateFolderIfNotExist(clientModpack.ModsDirectory.FullName);

            return clientModpack;
        }

        /// <summary>
        /// Sets a status, then fetches the file; a missing or unavailable file throws a
        /// ReasonException with UnableToRetrieveAddonFile, which aborts construction.
        /// </summary>
        private ProjectFile GetAddOnfile()
        {
            this.SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_GetModpackFromService, "Getting modpack...");
            var file = _projectRepository.GetAddonFileById(this._projectId, this._fileId, false);
            if (file == null || !file.IsAvailable)
            {
                _logger.Error("Cannot get AddonFile");
                throw new ReasonException(ModpackInstallCode.UnableToRetrieveAddonFile.ToString(),
                    $"ModpackInstallTask - Unable to get file: AddonId: {this._projectId}, FileID: {this._fileId}");
            }
            _logger.Info("Installing file - FileId: " + file.Id + ", FileName: " + file.FileName + ", DownloadURL: " + file.DownloadUrl);
            return file;
        }

        /// <summary>
        /// Registers the operation context under the instance id, removed again in
        /// OnCompletedAsync, then publishes a Pending operation status and a progress event at 0
        /// for the new instance.
        /// </summary>
        private void PublishProgressEvent()
        {
            this._operationRepository.Add(this._instance.Id.ToString(), this.OperationContext);
            this._eventBusService.Publish(new ProjectOperationChangedEvent(new ProjectOperationItem(this.OperationContext.OperationId,
                (int)this._instance.GameId,
                this._projectId,
                this._fileId,
                this._instance?.Name,
                Dratavo.Domain.Projects.Operation.ProjectOperationStatus.Pending,
                this._instance?.Authors.FirstOrDefault()?.Name,
                this._instance?.ProfileImagePath,
                this._instance?.Id.ToString(),
                ProjectType.Modpack,
                null,
                false,
                Dratavo.Domain.Projects.Operation.ProjectOperationType.Install)));

            this._eventBusService.Publish(new ProjectOperationProgressEvent(
                new ProjectOperationContext(
                    this.OperationContext.OperationId,
                    new ProjectCollection(this._instance.Id.ToString(), InstanceType.ModpackInstance),
                    (int)this._instance.GameId,
                    this._projectId,
                    this._instance.FileId,
                    Dratavo.Domain.Projects.Operation.ProjectOperationType.Install,
                    ProjectType.Modpack,
                    this._instance.Name,
                    this._instance.ProfileImagePath,
                    this._instance.Authors.FirstOrDefault()?.Name),
                "installing...",
                Dratavo_Radium_Localization_L.Status_Pending, 0));
        }

        /// <summary>
        /// Copies the manifest's overrides folder into the instance install directory and then
        /// deletes it from the extracted tree. An empty or blank Overrides name skips the step, and
        /// a named folder missing from the archive is skipped too; other errors are logged and
        /// rethrown.
        /// </summary>
        private async Task ApplyManifestOverridesAsync()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(this._manifest.Overrides))
                {
                    Logger.Info("Overrides specified in manifest but no folder exists in archive...skipping");
                    return;
                }
                var overridesDirectory = this._manifest.GetOverridesDirectory(this._tempFolder);
                if (overridesDirectory.Exists)
                {
                    this.SetStatus("Copying overrides...", "Copying overrides...");
                    await this.CopyFolderAsync(
                        overridesDirectory,
                        this._instance.InstallDirectory,
                        Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CopyingOverrideMask,
                        reportsStatus: ProgressReportType.Always);
                    var filesInOverrides = new List<string>();
                    // get all top level directories
                    foreach (var modFolder in overridesDirectory.EnumerateDirectories("*", SearchOption.TopDirectoryOnly))
                    {
                        // get all files within the top level directories and remove the override path portion of
                        // the path before adding it to the filesInOverrides list.
                        var files = modFolder.GetFiles("*", SearchOption.AllDirectories)
                            .Select(p => p.GetRelativePath(overridesDirectory))
                            .ToArray();
                        filesInOverrides.AddRange(files);
                    }
                    // The copied overrides are removed from the extracted tree before cleanup
                    // deletes the rest.
                    await this.DeleteFolderAsync(overridesDirectory, null, false, false, ProgressReportType.Always);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Cannot unpack manifest items");
                throw;
            }
        }

        /// <summary>
        /// Does nothing when no temp folder is set or it is absent on disk; otherwise sets a status
        /// and deletes it.
        /// </summary>
        private async Task DoCleanupAsync()
        {
            if (this._tempFolder == null || !Directory.Exists(this._tempFolder.FullName))
            {
                // folder doesn't exist; don't continue
                return;
            }
            this.SetStatus(
                Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTempFolder,
                "Deleting temp folder...");
            await this.DeleteFolderAsync(this._tempFolder, null, true);
        }
    }
}
