/*
 * Installs one project file into a modpack instance. It resolves the project and file from the
 * repository, installs the file's dependencies as child tasks, gets the package from a local copy
 * or the project file service, copies it into the mods directory, records the resulting project
 * instance on the modpack and then cleans up temporary files. OnRunAsync drives the sequence, and
 * later steps read state that earlier steps leave in fields (_installFile,
 * _localFileSpecification, _unzippedFolder, _backupFolder), so the call order matters. Dependency
 * tasks share one _installedDependencies set, which stops circular installs. Only the root task
 * writes the final outcome to the install token in OnCompletedAsync.
 */
namespace Dratavo.Radium.InstallManagement {
    using Common;
    using Common.Extensions;
    using Common.IO;
    using Dratavo.Extensions;
    using FenlaLia.Localization;
    using Domain.Analytics;
    using Domain.Events.Projects;
    using Domain.Games;
    using Domain.IO;
    using IFileSystemService = Domain.IO.IFileSystemService;
    using Domain.Modpacks;
    using Domain.Operation;
    using Domain.Projects;
    using Domain.Projects.Enabler;
    using Domain.Projects.Files;
    using Domain.Projects.Files.Integrity;
    using Domain.Projects.Operation;
    using Extensions;
    using Logging;
    using Mods;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs a single project install as a node in the install-task tree. Dependency installs are
    /// child tasks that get this task as their parent.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class ProjectInstallTask : BaseInstallTask {

        private static readonly LogCategory Logger = new LogCategory("ProjectInstallTask");

        /// <summary>
        /// When false, no dependency tasks are created. DoFinish then completes the token only if
        /// this is the root task.
        /// </summary>
        private readonly bool _installDependencies;
        /// <summary>
        /// When true, a successful DoFinish clears the install token on Project.
        /// </summary>
        private readonly bool _resetTokenWhenDone;
        /// <summary>
        /// Appends ".disabled" to the destination name, but only in the single-file copy branch of
        /// DoStandardCopyAsync.
        /// </summary>
        private readonly bool _installDisabled;
        private readonly InstallSource _installSource;
        /// <summary>
        /// Set only when SearchForLocalProjectVersion finds a non-blank path. GetLocalSourcePath
        /// still rejects it if the file no longer exists.
        /// </summary>
        private LocalFileSpecification _localFileSpecification;
        /// <summary>
        /// Filled at the start of OnRunAsync, either by FileId or from the project's default file.
        /// The run throws before any later step if it stays null.
        /// </summary>
        private Domain.Projects.Files.ProjectFile _installFile;
        private readonly ILogger _logger;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IGameRepository _gameRepository;
        private readonly IHttpRefererHeaderResolver _httpRefererHeaderResolver;
        private readonly IInstalledModService _installedModService;
        private readonly IProjectRepository _projectRepository;
        private readonly IAnalyticsService _analyticsService;
        private readonly IModFilePathFinder _modFilePathFinder;
        private readonly IProjectUpdateService _projectUpdateService;
        private readonly Domain.Games.Specifications.IGameSpecificationsService _gameSpecificationsService;
        private readonly IPathExService _pathExService;
        private readonly IFileSystemService _fileSystemService;
        private readonly IProjectStatusService _projectStatusService;
        private readonly IProjectInstallOperationHooks _projectInstallOperationHooks;
        private readonly IProjectFileService _projectFileService;
        private readonly IProjectEnablerService _projectEnablerService;
        /// <summary>
        /// Passed unchanged to FileQueryArgs and to every dependency task.
        /// </summary>
        private readonly int? _parentModpackProjectId;
        /// <summary>
        /// Applied to the instance in DoFinish. Dependency tasks are always created with false
        /// here.
        /// </summary>
        private readonly bool _isLocked;
        /// <summary>
        /// Passed to the enabler service in DoFinish. Dependency tasks are always created with
        /// true.
        /// </summary>
        private readonly bool _isEnabled;
        /// <summary>
        /// Project ids already claimed in this install tree. Each dependency task receives the same
        /// set instance, so an id added by any task is seen by all of them.
        /// </summary>
        private ISet<int> _installedDependencies;
        /// <summary>
        /// Resolved once from the metadata of the adapter passed to the constructor. It is not
        /// recomputed when OnRunAsync replaces Project.
        /// </summary>
        private readonly ProjectSpecifications _projectSpecifications;

        private string _zippedFilename;
        /// <summary>
        /// Result of _projectFileService.GetAsync. For unzipped packages it is a folder, and for a
        /// single-file package it serves as the copy source. It stays null when a local copy makes
        /// the download unnecessary.
        /// </summary>
        private string _unzippedFolder;
        /// <summary>
        /// Set only for UnzipDirectory packages. A non-null value enables the restore after a copy
        /// failure and is removed during cleanup.
        /// </summary>
        private string _backupFolder;
        /// <summary>
        /// Collects the game id, category, install path, backup path and modules during the run,
        /// then is handed to the OnInstalled hook.
        /// </summary>
        private InstallOperationContext _installOperationContext;

        public InstalledModChangedReason _changeReason = InstalledModChangedReason.Installed;

        /// <summary>
        /// Only stores services and options, apart from two things: the passed project's install
        /// token is set to this task's Token immediately, and the project specifications are
        /// resolved here.
        /// </summary>
        public ProjectInstallTask(
            ILogger logger,
            IPathExService pathExService,
            IFileSystemService fileSystemService,
            IProjectStatusService projectStatusService,
            IModpackInstanceRepository modpackInstanceRepository,
            IGameRepository gameRepository,
            IHttpRefererHeaderResolver refererResolver,
            IInstalledModService installedModService,
            IProjectRepository projectRepository,
            IAnalyticsService analyticsService,
            IModFilePathFinder modFilePathFinder,
            IProjectUpdateService projectUpdateService,
            Domain.Games.Specifications.IGameSpecificationsService gameSpecificationsService,
            IProjectInstallOperationHooks projectInstallHooks,
            IProjectFileService projectFileService,
            IProjectEnablerService projectEnablerService,
            IInstallTask parentInstallTask, ProjectAdapter project, string modpackId, int projectId, int fileId, int? parentModpackProjectId, ISet<int> installedDependencies = null, InstallSource installSource = InstallSource.Default, bool installDisabled = false, bool resetTokenWhenDone = true, bool installDependencies = true, bool isLocked = false, bool isEnabled = true)
            : base(parentInstallTask) {
            Project = project;
            ModpackId = modpackId;
            ProjectId = projectId;
            FileId = fileId;
            _parentModpackProjectId = parentModpackProjectId;
            _isLocked = isLocked;
            Project.SetInstallToken(Token);
            DownloadDate = DateTime.UtcNow;
            Progress = 0;
            _logger = logger;
            _pathExService = pathExService;
            _fileSystemService = fileSystemService;
            _projectStatusService = projectStatusService;
            _modpackInstanceRepository = modpackInstanceRepository;
            _gameRepository = gameRepository;
            _httpRefererHeaderResolver = refererResolver;
            _installedModService = installedModService;
            _projectRepository = projectRepository;
            _analyticsService = analyticsService;
            _modFilePathFinder = modFilePathFinder;
            _projectUpdateService = projectUpdateService;
            _gameSpecificationsService = gameSpecificationsService;
            // A null set starts a new tree. A dependency task receives this task's set instead.
            _installedDependencies = installedDependencies ?? new HashSet<int>();
            _installSource = installSource;
            _installDisabled = installDisabled;
            _resetTokenWhenDone = resetTokenWhenDone;
            _installDependencies = installDependencies;
            _projectInstallOperationHooks = projectInstallHooks;
            _projectFileService = projectFileService;
            _projectEnablerService = projectEnablerService;
            _projectSpecifications = _gameSpecificationsService.GetProjectSpecifications(project.ProjectMetadata);
            _installOperationContext = new InstallOperationContext();
            _isEnabled = isEnabled;
        }

        /// <summary>
        /// Takes only the per-install arguments. The remaining constructor options take their
        /// default values.
        /// </summary>
        public delegate ProjectInstallTask Factory(IInstallTask parentInstallTask, ProjectAdapter project, string modpackId, int projectId, int fileId, int? parentModpackProjectId, bool isLocked = false, bool isEnabled = true);

        public string ModpackId { get; }
        public int ProjectId { get; }
        public int FileId { get; }
        public DateTime DownloadDate { get; }

        public ProjectAdapter Project { get; private set; }

        public Guid InstanceId { get; }

        /// <summary>
        /// Queried from the repository on every access, so each use sees the repository's current
        /// object. It is null when ModpackId is unknown.
        /// </summary>
        public ModpackInstance ModpackInstance => _modpackInstanceRepository.GetModpack(ModpackId);

        protected override async Task<object> OnRunAsync() {
            try {
                // Checked once up front. Later accesses assume the modpack still exists.
                if (ModpackInstance == null) {
                    throw new InvalidOperationException("You cannot install a project to a non-existent game instance!");
                }
                _installOperationContext.GameId = ModpackInstance.GameId;
                // The freshly loaded project replaces the adapter given to the constructor. From
                // here on, Project wraps this loaded project.
                var project = await _projectRepository.GetProjectByIdAsync(ProjectId, true, false)
                    ?? throw new InvalidOperationException($"Unable to retrieve project {ProjectId} from database");
                Project = new ProjectAdapter(project);
                // A FileId of -1 skips the lookup. A lookup that returns null falls back in the
                // same way.
                _installFile = (FileId != -1) ? _projectRepository.GetAddonFileById(ProjectId, FileId, true) : null;
                if (_installFile == null) {
                    SetStatus(InstallTaskStatus.DeterminingFile, FenlaLia.Localization.Dratavo_Radium_Localization_L.Addon_InstallTask_Status_FindingLatest, "Determining file...");
                    // Falls back to the project's default file through GetLatestModFile, which
                    // also returns null for an unknown game.
                    _installFile = GetLatestModFile(project);
                    if (_installFile == null) {
                        throw new Exception($"Error fetching latest file version for project: {project.Id}");
                    }
                }

                List<Domain.Projects.Project> failedDependencies = null;
                // Dependencies run before this file is copied. A dependency without a file only
                // reaches failedDependencies when this file is an alternate; otherwise the whole
                // run throws.
                if (_installDependencies) {
                    // Install dependencies first
                    failedDependencies = await DoInstallDependenciesAsync();
                }

                // Don't copy to modsfolder if we are for the libraries mods folder
                if (IsRootTask is false && _installFile.Modules.Any(module => module.IsWorkingCopy(ModpackInstance.ModsDirectory.FullName))) {
                    // A non-root task whose module is already a working copy inside the mods
                    // directory copies nothing. It reuses or builds an instance but does not call
                    // DoFinish, so nothing is added to the modpack here.
                    var installedModInstance = GetInstalledProjectByModID(_installFile.ProjectId);
                    if (installedModInstance == null) {
                        installedModInstance = DoCreateProjectInstance();
                    }

                    return new ProjectInstallCompletedEventArgs(installedModInstance, ProjectInstallCode.SuccessSkipWorkingCopy, IsProjectInstalled(Project.ProjectId));
                }

                // When a local copy of a single-file package is found, no download happens and
                // _unzippedFolder stays null. The copy step then reads from the local path instead.
                SearchForLocalProjectVersion();

                // Downloads unless both hold: a local file exists, and the package is a
                // non-unzipped CopyFile or NoCopyDirectory. For example, a non-unzipped CopyFile
                // with a local copy skips GetAsync, while an UnzipDirectory package with a local
                // copy still downloads.
                if (ShouldDownloadProjectVersion()
                    || !(_projectSpecifications.ShouldUnzip == false && (Project.ProjectMetadata.PackageType == GameSectionPackageMapPackageType.CopyFile || Project.ProjectMetadata.PackageType == GameSectionPackageMapPackageType.NoCopyDirectory))) {
                    var query = new FileQueryArgs(
                        Project.ProjectMetadata,
                        Project.GetInternalObject<Radium.Addons.AddonInstance>()?.InstalledFile,
                        _installFile,
                        OperationContext,
                        _parentModpackProjectId
                    );


                    // The copy step and DoFinish read this value. For UnzipDirectory and Folder
                    // packages the condition above is always true, so the value is set before
                    // DoFinish enumerates it.
                    var unzipedFolder = await _projectFileService.GetAsync(query);
                    _unzippedFolder = unzipedFolder;
                }

                // Read before the new instance is recorded. The path and file id are captured now
                // so DeletePreviousProjectFile compares against the old values.
                var previousInstalledModInstance = GetPreviousInstalledProjectInstance(Project?.ProjectId);
                var previousInstalledFilePath = previousInstalledModInstance?.InstalledFilePath;
                var previousInstalledFileId = previousInstalledModInstance?.InstalledFile?.Id;
                
                // The new instance keeps the InstanceID of any existing entry for the same
                // project, so it replaces that entry rather than duplicating it.
                var newModInstance = DoCreateProjectInstance();
                await DoFileCopyAsync(newModInstance, previousInstalledModInstance);

                // Records the instance on the modpack, sets its status, lock state and active
                // state, and completes the token.
                DoFinish(newModInstance, true);

                // The hook runs after the instance is recorded, with the context filled by the
                // earlier steps.
                await _projectInstallOperationHooks.OnInstalled(_installOperationContext);

                // Delete previous file if needed
                if (previousInstalledModInstance != null) {
                    // The old file survives when it is missing, or has the same path or the same
                    // file id as the new install.
                    DeletePreviousProjectFile(previousInstalledFilePath, previousInstalledFileId, newModInstance);
                }

                if (failedDependencies != null && failedDependencies.Any()) {
                    // Each failed dependency becomes one line with its website URL wrapped in
                    // Hyperlink tags. With two failures, the list ends as "-
                    // <Hyperlink>u1</Hyperlink>\r\n- <Hyperlink>u2</Hyperlink>".
                    var message = "Install successful, but incomplete.\r\n\r\nThe following dependencies must be installed manually: \r\n\r\n- " +

                        string.Join("\r\n- ",
                            failedDependencies
                                .Select(d => d.WebsiteUrl)
                                .Select(l => $"<Hyperlink>{l}</Hyperlink>")
                        );
                    return new ProjectInstallCompletedEventArgs(
                        newModInstance,
                        ProjectInstallCode.SuccessMissingDependencyFiles,
                        IsProjectInstalled(Project.ProjectId),
                        message
                    );
                } else {
                    // IsProjectInstalled is evaluated after DoFinish, so it reflects the newly
                    // recorded entry.
                    return new ProjectInstallCompletedEventArgs(
                        newModInstance,
                        ProjectInstallCode.Success,
                        IsProjectInstalled(Project.ProjectId)
                    );
                }
            } finally {
                // These run regardless of whether an exception was thrown.  Things like disk full exceptions can occur during Backup / Unzip / Copy.
                await DoCleanupAsync();
            }
        }

        [SuppressMessage("Style", "IDE0019:Use pattern matching", Justification = "<Pending>")]
        private ProjectInstance GetInstalledProjectByModID(int projectId) {
            // Returns null when the modpack has no entry for the id.
            return ModpackInstance.InstalledProjectsByModId.TryGetValue(projectId, out var mod) ? mod : null;
        }

        /// <summary>
        /// Checks the modpack's current entries. Dependency checks rely on a finished child task
        /// having already added its project.
        /// </summary>
        private bool IsProjectInstalled(int id) {
            return ModpackInstance.InstalledProjectsByModId.ContainsKey(id);
        }

        /// <summary>
        /// Returns null when the game id is unknown to the game repository. Otherwise it returns
        /// the project's DefaultFile, which may itself be null.
        /// </summary>
        private Domain.Projects.Files.ProjectFile GetLatestModFile(Domain.Projects.Project addon) {
            if (!_gameRepository.TryGet(addon.GameId, out var game)) {
                return null;
            }
            var addonFile = addon.DefaultFile;

            return addonFile;

        }

        /// <summary>
        /// Each step has its own try block, so one failure does not skip the others. Errors are
        /// only logged, so cleanup in OnRunAsync's finally never replaces the run's own exception.
        /// The order is zip, backup, then unzipped folder.
        /// </summary>
        private async Task DoCleanupAsync() {
            try {
                DoCleanupZip();
            } catch (Exception ex) {
                _logger.Error(ex, "Unable to delete downloaded package");
            }

            try {
                await DoCleanupBackupAsync();
            } catch (Exception ex) {
                _logger.Error(ex, "Unable to delete backup folder");
            }
            try {
                await DoCleanupUnzippedAsync();
            } catch (Exception ex) {
                _logger.Error(ex, "Unable to delete unzipped folder");
            }
        }

        /// <summary>
        /// Runs from the finally block, after any restore in DoStandardCopyAsync has already used
        /// the backup.
        /// </summary>
        private async Task DoCleanupBackupAsync() {
            if (_backupFolder == null || !Directory.Exists(_backupFolder)) {
                return;
            }

            SetStatus(InstallTaskStatus.DeleteBeckupFolder, FenlaLia.Localization.Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingBackupFolder, FenlaLia.Localization.Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingBackupFolder);
            await DeleteFolderAsync(new DirectoryInfo(_backupFolder), null, true, reportsStatus: ProgressReportType.NoNumericProgress);
        }

        /// <summary>
        /// Directory.Exists is false for a plain file path, so this step only removes folders.
        /// </summary>
        private async Task DoCleanupUnzippedAsync() {
            if (_unzippedFolder == null || !Directory.Exists(_unzippedFolder)) {
                return;
            }

            SetStatus(InstallTaskStatus.DeletingTempFolder, FenlaLia.Localization.Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTempFolder, FenlaLia.Localization.Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTempFolder);
            await DeleteFolderAsync(new DirectoryInfo(_unzippedFolder), null, true, reportsStatus: ProgressReportType.NoNumericProgress);
        }

        /// <summary>
        /// Deletion failures are retried, and the last exception is logged rather than thrown.
        /// </summary>
        private void DoCleanupZip() {
            if (_zippedFilename == null || !File.Exists(_zippedFilename)) {
                return;
            }

            SetStatus(InstallTaskStatus.DeleteTempZip, FenlaLia.Localization.Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTemporaryZip, FenlaLia.Localization.Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTemporaryZip);
            Exception lastException = null;
            // Makes three attempts with a blocking 500 ms sleep after each failure. Two failures
            // followed by a success return after about one second. Three failures log the last
            // exception after about 1.5 seconds.
            for (int retries = 1; retries <= 3; retries++) {
                try {
                    File.Delete(_zippedFilename);
                } catch (Exception ex) {
                    lastException = ex;
                    Thread.Sleep(500);
                    continue;
                }
                // no exception happened, leave the method
                return;
            }
            _logger.Error(lastException, "Unable to delete downloaded package");
        }

        /// <summary>
        /// Any failure here is logged and swallowed, so it cannot turn a successful install into an
        /// error.
        /// </summary>
        private void DeletePreviousProjectFile(string previousInstalledFilePath, int? previousInstalledFileId, ProjectInstance currentProjectInstance) {
            try {
                if (previousInstalledFilePath == null) {
                    return;
                }

                if (!File.Exists(previousInstalledFilePath)) {
                    return;
                }

                // The new install wrote to the same path, so deleting it would remove the new
                // file.
                if (previousInstalledFilePath == currentProjectInstance.InstalledFilePath) {
                    return;
                }

                // Equal ids mean the same file version. This includes the case where both ids are
                // null.
                if (previousInstalledFileId == currentProjectInstance.InstalledFile?.Id) {
                    return;
                }

                _logger.Info("Delete previous project file '" + previousInstalledFilePath + "'");
                // Cleared first because File.Delete throws UnauthorizedAccessException on a
                // read-only file.
                PathEx.RemoveReadOnlyAttributeFromPath(previousInstalledFilePath);
                File.Delete(previousInstalledFilePath);
            } catch (Exception ex) {
                _logger.Error(ex, "Install project task: delete existing file error");
            }
        }

        [SuppressMessage("Style", "IDE0019:Use pattern matching", Justification = "Exception in this context")]
        [SuppressMessage("Style", "IDE0041:Use 'is null' check", Justification = "Exception in this context")]
        [SuppressMessage("Style", "IDE0046:Convert to conditional expression", Justification ="Exception in this context")]
        private bool IsFileDifferent(Domain.Projects.Files.ProjectFile projectInstalledFile, Domain.Projects.Files.ProjectFile file) {
            if (ReferenceEquals(projectInstalledFile, null) || ReferenceEquals(file, null)) {
                return !ReferenceEquals(projectInstalledFile, file);
            }
            if (projectInstalledFile.Id != file.Id) {
                return true;
            }
            if (projectInstalledFile.Modules == null) {
                return true;
            }
            if (projectInstalledFile.Modules.Count != file.Modules.Count) {
                return true;
            }

            // Duplicates collapse in the set. {1,2} against {2,3} leaves {1,3}, so the files
            // differ. {1,1,2} against {1,2,2} has equal counts and leaves nothing, so they count
            // as equal.
            HashSet<long> projectFileFingerprints = new HashSet<long>(projectInstalledFile.Modules.Select(p => p.Fingerprint));
            projectFileFingerprints.SymmetricExceptWith(file.Modules.Select(p => p.Fingerprint));
            if (projectFileFingerprints.Count > 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resets the instance's markers for a fresh install, then replaces InstalledFile only when
        /// IsFileDifferent reports a change.
        /// </summary>
        private void SetInstallFile(ProjectInstance projectInstance, Domain.Projects.Files.ProjectFile addonFile) {
            if (projectInstance.IsModified && projectInstance.InstalledFile != null) {
                projectInstance.IsModified = false;
            }

            if (projectInstance.IsWorkingCopy) {
                // Can only clear the flag or keep it. Each module of the current installed file is
                // re-tested with an empty base path.
                projectInstance.IsWorkingCopy = projectInstance.InstalledFile.Modules.Any(module => _pathExService.IsWorkingCopy(module, ""));
            }

            if (projectInstance.IsFuzzyMatch) {
                projectInstance.IsFuzzyMatch = false;
            }

            // Clears fingerprint flags on the modules of the file installed before the swap below.
            projectInstance.InstalledFile?.Modules?.ForEach(module => {
                module.InvalidFingerprint = false;
            });

            // When the file changes, FileNameOnDisk is reset along with it.
            if (IsFileDifferent(projectInstance.InstalledFile, addonFile)) {
                projectInstance.FileNameOnDisk = null;
                projectInstance.InstalledFile = addonFile;
            }
        }

        /// <summary>
        /// On success, records and activates the instance. On failure, files are deleted and the
        /// entry removed only when the service considers the instance valid.
        /// </summary>
        private void DoFinish(ProjectInstance projectInstance, bool successful, bool userCancel = false) {
            if (successful) {
                projectInstance.DateUpdated = DateTime.UtcNow;
                SetInstallFile(projectInstance, _installFile);

                _installOperationContext.Modules = _installFile.Modules;

                // For these package types, any subfolder with a non-empty name gives the category
                // a directory: the modpack install path, if none is set yet.
                if (Project.ProjectMetadata.PackageType == GameSectionPackageMapPackageType.UnzipDirectory 
                    || Project.ProjectMetadata.PackageType == GameSectionPackageMapPackageType.Folder) {
                    foreach (var subFolder in Directory.EnumerateDirectories(_unzippedFolder)) {
                        if (!string.IsNullOrEmpty(Path.GetFileName(subFolder))) {
                            var category = Project.ProjectMetadata.CategorySection;
                            if (category.Directory == null) {
                                category.SetDirectory(ModpackInstance.InstallPath);
                            }
                        }
                    }
                }

                // The instance is added first, so the enabler below receives an InstalledProjects
                // list that already contains it.
                ModpackInstance.AddOrUpdateProject(projectInstance);
                _projectStatusService.ChangeProjectStatus(projectInstance, ModpackInstance.Id, ModStatus.Normal);
                if (_isLocked) {
                    projectInstance.SetIsLocked(true);
                }
                // Uses the modpack's mods directory and _isEnabled.
                _projectEnablerService.ChangeProjectActiveState(ModpackInstance.GameId, ModpackId, projectInstance, ModpackInstance.InstalledProjects, _isEnabled, ModpackInstance.ModsDirectory.FullName);

                // The token is marked complete only for the root task, or when dependency installs
                // are enabled.
                if (IsRootTask || _installDependencies) {
                    Token.IsActive = false;
                    Token.Progress = 100;
                    Token.IsComplete = true;
                }
                if (_resetTokenWhenDone) {
                    Project.SetInstallToken(null);
                }
            } else {
                if (_installedModService.IsProjectInstallValid(projectInstance)) {
                    _installedModService.DeleteProjectFiles(ModpackInstance, projectInstance);
                    ModpackInstance.RemoveInstalledProject(projectInstance);
                }
            }
        }

        /// <summary>
        /// Maps the final outcome onto the token, but only for the root task. Dependency tasks
        /// return at once, leaving the token for the root.
        /// </summary>
        protected override Task OnCompletedAsync(InstallTaskCompletedEventArgs args) {
            // Don't clear install token for dependencies
            if (RootInstallTask != this) {
                return Task.CompletedTask;
            }

            var modpack = ModpackInstance;
            switch (args.Reason) {
                case OperationCompletionReason.Successful:
                    // Saves the repository to disk only when the modpack still exists.
                    if (modpack != null) {
                        Token.CompletionResult = OperationCompletionReason.Successful;
                        Token.Progress = 1;
                        _modpackInstanceRepository.SaveToDisk();
                    }
                    break;
                // Unlike the other two cases, cancellation updates the token even when the modpack
                // no longer exists.
                case OperationCompletionReason.Cancelled:
                    SetStatus(InstallTaskStatus.Cancelling, "Cancelling...", "Cancelling...");
                    Token.IsActive = false;
                    Token.CompletionResult = OperationCompletionReason.Cancelled;
                    Token.IsComplete = true;
                    break;
                case OperationCompletionReason.Error:
                    if (modpack != null) {
                        SetStatus(InstallTaskStatus.Cancelling, "Cancelling...", "Cancelling...");
                        Token.ErrorReason = OperationErrorReason.General;
                        // The checks run in order and a later match overwrites an earlier one. For
                        // example, a disk-full IOException ends as NotEnoughSpaceOnTheDisk, not IOException.
                        if (args.Exception is IOException) {
                            Token.ErrorReason = OperationErrorReason.IOException;
                        }
                        if (args.Exception is NotEnoughSpaceOnDiskException || args.Exception.IsExceptionIsDiskFull()) {
                            Token.ErrorReason = OperationErrorReason.NotEnoughSpaceOnTheDisk;
                        }

                        if (args.Exception is UnauthorizedAccessException) {
                            Token.ErrorReason = OperationErrorReason.Permissions;
                        }
                        if (args.Exception is ModFileIntegrityCheckFailedException) {
                            Token.ErrorReason = OperationErrorReason.ModFileIntegrityCheckFailed;
                        }

                        Token.IsActive = false;
                        // Falls back to a generic text when no exception is attached.
                        Token.ErrorText = args.Exception == null ? "Addon installation failed" : args.Exception.Message;
                        Token.CompletionResult = OperationCompletionReason.Error;
                        Token.IsComplete = true;
                    }
                    break;
            }

            return Task.CompletedTask;
        }

        private async Task DoFileCopyAsync(ProjectInstance newModInstance, ProjectInstance previousInstalledModInstance) {
            var copiedFiles = await DoStandardCopyAsync(newModInstance, previousInstalledModInstance);
            // An empty result leaves the instance's file paths untouched.
            if (!copiedFiles.IsEmpty()) {
                newModInstance.SetFilePaths(copiedFiles);
            }
        }

        /// <summary>
        /// Optionally backs up, deletes old files, copies either one file or a whole folder, and
        /// returns every destination path. On failure it restores the backup when one exists.
        /// </summary>
        private async Task<IEnumerable<string>> DoStandardCopyAsync(ProjectInstance newModInstance, ProjectInstance previousInstalledModInstance) {
            var copiedFiles = new HashSet<string>();
            try {
                // Checked before any backup or deletion, so a cancellation here leaves the mods
                // folder untouched.
                CheckCancellation();

                // Create the backup folder for category packages.
                if(Project.ProjectMetadata.PackageType == GameSectionPackageMapPackageType.UnzipDirectory) {
                    // A backup is taken only for UnzipDirectory packages, so a restore on failure
                    // happens only for them.
                    _backupFolder = BackupFiles(newModInstance);
                }

                // The throw goes to the catch below, which restores from the backup if one was
                // already taken.
                if (newModInstance.InstallPath == null) {
                    var message = "Unable to install addon, due to a missing install path!";
                    Logger.Warn(message, new { Project.ProjectId });
                    throw new Exception(message);
                }
                var installFolder = newModInstance.ModsFolderPath;

                SetStatus(InstallTaskStatus.CopyFiles, FenlaLia.Localization.Dratavo_Radium_Localization_L.Addon_InstallTask_Status_CopyingFiles, FenlaLia.Localization.Dratavo_Radium_Localization_L.Addon_InstallTask_Status_CopyingFiles);

                // When the specification requires it, the previous instance's files are deleted
                // first, then whatever occupies the new instance's target.
                if (_projectSpecifications.ShouldDeleteTargetPathBeforeCopy) {
                    if (previousInstalledModInstance != null) {
                        _installedModService.DeleteProjectFiles(ModpackInstance, previousInstalledModInstance);
                    }

                    _installedModService.DeleteProjectFiles(ModpackInstance, newModInstance);
                }

                if (_projectSpecifications.ShouldUnzip == false && (Project.ProjectMetadata.PackageType == GameSectionPackageMapPackageType.CopyFile || Project.ProjectMetadata.PackageType == GameSectionPackageMapPackageType.NoCopyDirectory) ) {
                    // A null FileName becomes empty. For example, "a.jar" with _installDisabled
                    // set is written as "a.jar.disabled".
                    string fileDestinationName = (_installFile.FileName ?? string.Empty);
                    if (_installDisabled) {
                        fileDestinationName += ".disabled";
                    }

                    if (!Directory.Exists(installFolder)) {
                        Directory.CreateDirectory(installFolder);
                    }

                    // The target folder is the instance's ModsFolderPath, created above if needed.
                    var destFile = Path.Combine(installFolder, fileDestinationName);
                    // The local copy is preferred. The downloaded file, which GetAsync returns for a
                    // package that is not unzipped, is used only when no local source exists.
                    File.Copy(GetLocalSourcePath() ?? _unzippedFolder, destFile, true);
                    copiedFiles.Add(destFile);
                }
                else {
                    // The folder contents go into the modpack's mods directory rather than the
                    // instance's ModsFolderPath. The returned names are merged into the result
                    // set.
                    var copiedFilenames = await CopyFolderAsync(new DirectoryInfo(_unzippedFolder), ModpackInstance.ModsDirectory, null, true, false, true, ProgressReportType.Always);
                    copiedFiles.UnionWith(copiedFilenames);
                }
            } catch (Exception ex) {
                Logger.Error(ex, "File Copy Failure!");
                // A disk-full error is rethrown as NotEnoughSpaceOnDiskException before any
                // restore is attempted. OnCompletedAsync then reports it as
                // NotEnoughSpaceOnTheDisk.
                if (ex.IsExceptionIsDiskFull()) {
                    throw new NotEnoughSpaceOnDiskException(ex.Message, OperationErrorReason.NotEnoughSpaceOnTheDisk);
                }

                // Other copy errors are rethrown after an optional restore. A restore failure
                // propagates instead.
                try {
                    // Only UnzipDirectory packages have a backup, so other package types are
                    // rethrown without a restore.
                    if (_backupFolder != null) {
                        // restore backup
                        await DoFileRestoreAsync(newModInstance);
                    }
                } catch (Exception ex2) {
                    Logger.Error(ex2, "File Restore Failure!");
                    throw;
                }
                throw;
            }
            return copiedFiles;
        }

        /// <summary>
        /// Copies each module folder that already exists under the instance's ModsFolderPath into a
        /// new temp folder, keeping the folder names. The path is returned and recorded even when
        /// nothing was copied.
        /// </summary>
        private string BackupFiles(ProjectInstance project) {

            // A unique number keeps concurrent installs from sharing a backup folder.
            var backupFolder = Path.Combine(Common.IO.Utility.TempPath, Common.IO.Utility.UniqueNumber.ToString());
            foreach(var module in _installFile.Modules) {
                var backupPath = Path.Combine(project.ModsFolderPath, module.Foldername);
                if (Directory.Exists(backupPath)) {
                    FileUtility.CopyFolder(backupPath, backupFolder + Path.DirectorySeparatorChar + module.Foldername, false, true);
                }
            }
            _installOperationContext.BackupPath = backupFolder;
            return backupFolder;
        }

        /// <summary>
        /// Copies the backup back onto the instance's ModsFolderPath.
        /// </summary>
        private async Task DoFileRestoreAsync(ProjectInstance modInstance) {
            _logger.Info("Restoring backup for failed install", new { Path = _backupFolder });
            await CopyFolderAsync(new DirectoryInfo(_backupFolder), new DirectoryInfo(modInstance.ModsFolderPath), null, false, true, true);
        }

        /// <summary>
        /// A null id yields null, so no previous instance is assumed.
        /// </summary>
        private ProjectInstance GetPreviousInstalledProjectInstance(int? projectId) {
            if (projectId == null) {
                return null;
            }

            return GetInstalledProjectByModID(projectId.Value);
        }

        /// <summary>
        /// Installs each dependency of _installFile as a sequential child task. It returns the
        /// dependencies skipped for lacking a file, which is possible only when this file is an
        /// alternate.
        /// </summary>
        private async Task<List<Domain.Projects.Project>> DoInstallDependenciesAsync() {
            // Claims this project before scanning. If A depends on B and B on A, B's task finds A
            // in the shared set and skips it with a warning.
            _installedDependencies.Add(_installFile.ProjectId);
            // Dependencies on the project itself are dropped here.
            var dependencies = _installFile.Dependencies.Where(md => md.AddonId != Project.ProjectId);
            // Preload Addons
            var required = dependencies.ToArray();

            var addonIds = required.Select(p => p.AddonId).ToList();

            // Refreshes every dependency project in one repository call before the loop loads them
            // individually.
            await _projectRepository.UpdateProjectsAsync(addonIds, false);

            // End Preload

            var failedDependencies = new List<Domain.Projects.Project>();

            // Dependencies that are already installed, or not acceptable for this file, are
            // skipped without a record.
            foreach (var dependency in required) {
                if (IsProjectInstalled(dependency.AddonId) || !dependency.IsAcceptable(_installFile)) {
                    continue;
                }
                // A project claimed elsewhere in this tree but not yet installed is a cycle, so it
                // is skipped.
                if (_installedDependencies.Contains(dependency.AddonId)) {
                    Logger.Warn($"Detected circular dependency reference. Will not fetch addon {dependency.AddonId}.");
                    continue;
                }

                // A dependency missing from the database aborts the whole install, not just this
                // dependency.
                var project = await _projectRepository.GetProjectByIdAsync(dependency.AddonId, true, false);

                if (project == null) {
                    throw new Exception("Unable to install dependency. The following addon ID could not be found in the database: " + dependency.AddonId.ToString());
                }
                // Uses the same default-file lookup as the parent.
                var dependencyLatestFile = GetLatestModFile(project);
                if (dependencyLatestFile == null) {
                    failedDependencies.Add(project);
                    // For a non-alternate file, a dependency without a file fails the install with
                    // FailedMissingDependencyFiles. An alternate file only records it and moves
                    // on.
                    if (!_installFile.IsAlternate) {
                        var completedEventArgs = new ProjectInstallCompletedEventArgs(null, ProjectInstallCode.FailedMissingDependencyFiles, IsProjectInstalled(Project.ProjectId),
                            "Unable to install dependency. A latest file could not be found for the following addon ID: " + dependency.AddonId.ToString());
                        throw new InstallTaskFailedException(
                            new Exception("Install failed. Unable to install the following addon dependency:\r\n\t'" + project?.Name + "' - " + project?.WebsiteUrl),
                            completedEventArgs,
                            completedEventArgs.Message);
                    } else {
                        continue;
                    }
                }
                // Shares every service, the dependency set and the install options. The child is
                // created unlocked and enabled regardless of this task's own settings.
                var dependencyInstallTask = new ProjectInstallTask(_logger, _pathExService, _fileSystemService, _projectStatusService, _modpackInstanceRepository, _gameRepository, _httpRefererHeaderResolver, _installedModService, _projectRepository, _analyticsService, _modFilePathFinder, _projectUpdateService, _gameSpecificationsService, _projectInstallOperationHooks, _projectFileService, _projectEnablerService, this, new ProjectAdapter(project), ModpackId, dependencyLatestFile.ProjectId, dependencyLatestFile.Id, _parentModpackProjectId, _installedDependencies, _installSource, _installDisabled, _resetTokenWhenDone, _installDependencies, false, true);
                // Awaited, so dependencies install one at a time, and a failure in a child
                // propagates out of this loop.
                await RunChildAsync(dependencyInstallTask);
            }

            return failedDependencies;
        }

        /// <summary>
        /// The mod path combines the mods directory with the first module's folder name, and is
        /// null when there is none. An existing entry's InstanceID is carried over. The file must
        /// be non-null because file.ProjectId is read.
        /// </summary>
        private ProjectInstance CreateProjectInstance(Domain.Projects.Project project, Domain.Projects.Files.ProjectFile file) {
            var gamePath = ModpackInstance.ModsDirectory.FullName;

            var localFolderName = file?.Modules?.FirstOrDefault()?.Foldername;
            var modPath = string.IsNullOrEmpty(localFolderName) ? null : Path.Combine(gamePath, localFolderName);
            var projectInstance = new ProjectInstance(project, file, gamePath, modPath);
            var previousModInstance = GetInstalledProjectByModID(file.ProjectId);
            if (previousModInstance != null) {
                projectInstance.SetInstanceID(previousModInstance.InstanceID);
            }

            return projectInstance;
        }

        /// <summary>
        /// Records the new instance's category and folder path in the operation context for the
        /// hook.
        /// </summary>
        private ProjectInstance DoCreateProjectInstance() {
            var newModInstance = CreateProjectInstance(Project.ProjectMetadata, _installFile);
            newModInstance.InstallSource = _installSource;

            _installOperationContext.GameCategoryId = newModInstance.CategoryClassID;
            _installOperationContext.InstallPath = newModInstance.ModsFolderPath;
            
            return newModInstance;
        }

        private void SearchForLocalProjectVersion() {
            // The modpack Id must parse as a Guid, or Guid.Parse throws and the run fails.
            var sourcePath = _modFilePathFinder.FindFilePath(_installFile.Id, Guid.Parse(ModpackInstance.Id), Convert.ToInt32(ModpackInstance.GameId));
            if (string.IsNullOrWhiteSpace(sourcePath)) {
                return;
            }

            // A blank result leaves the specification unset, which means the package is
            // downloaded.
            _localFileSpecification = new LocalFileSpecification(sourcePath, true);
        }

        /// <summary>
        /// True when no existing local file is available.
        /// </summary>
        private bool ShouldDownloadProjectVersion() => GetLocalSourcePath() == null;

        /// <summary>
        /// Re-checks the file on every call, so a file removed after the search counts as absent.
        /// </summary>
        private string GetLocalSourcePath() {
            if (_localFileSpecification == null) {
                return null;
            }

            if (string.IsNullOrWhiteSpace(_localFileSpecification.Path) || !File.Exists(_localFileSpecification.Path)) {
                return null;
            }

            return _localFileSpecification.Path;
        }
    }
}
