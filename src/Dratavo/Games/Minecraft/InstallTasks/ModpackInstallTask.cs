/*
 * Installs one Minecraft modpack as a game instance and reports how the install ended.
 * Construction resolves the install folder, either the one passed in or one derived from settings
 * and the sanitized project name. It then fetches the project file and either reuses an instance
 * already registered at that folder or creates a new, uniquely named one, publishing an
 * in-progress event. Running writes an install journal, runs the addon install child task, passes
 * the resulting AddonInstance to the modpack installer, then removes blacklisted files and
 * initializes the instance. The completion handler turns the outcome into token state,
 * notifications and cleanup of the folder, database entry and journal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Domain.Collection;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Journal;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Games.Minecraft.Events;
using Dratavo.Games.Minecraft.Exceptions;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Radium.Utilities;
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;
using ModpackInstallCode = Dratavo.Games.Minecraft.Events.ModpackInstallCode;

namespace Dratavo.Games.Minecraft.InstallTasks
{
    /// <summary>
    /// The ModpackInstallTask is responsible for installing a singular modpack.
    /// It spawns the addon install task and the modpack installer.
    /// </summary>
    public class ModpackInstallTask : HostedModpackInstallTask
    {
        /// <summary>
        /// GetErrorMessage compares failure messages against this text and treats a match like a
        /// missing message, replacing it with a message that names the project id.
        /// </summary>
        private static readonly string kOverwriteErrorString = "One or more errors occurred.";

        /// <summary>
        /// Factory interface to create <see cref="ModpackInstallTask"/> instances.
        /// </summary>
        public delegate ModpackInstallTask Factory(ProjectAdapter project,
                                                   int fileId,
                                                   string profileNameOverride = null,
                                                   bool ignoreAvailableSpace = false,
                                                   InstallSource installSource = InstallSource.Default,
                                                   string installPath = null,
                                                   string operationId = null);

        /// <summary>
        /// All services are injected once in the constructor and never reassigned; the resolver and
        /// the name sanitizer are already needed during construction to compute the install folder.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IGameInstanceScanService _gameInstanceScanService;
        private readonly IGameInstanceService _gameInstanceService;
        private readonly IModpackOptionsService _modpackOptionsService;
        private readonly IPathExService _pathExService;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IEventBusService _eventBusService;
        private readonly IModpackNameSanitizer _modpackNameSanitizer;
        private readonly IInstallJournalService _installJournalService;

        private readonly ProjectAdapter _project;
        private readonly string _groupId;
        /// <summary>
        /// Set by Initialize during construction, either to an existing instance found at the
        /// install path or to a newly created one. Later steps and both completion paths
        /// dereference it.
        /// </summary>
        private MinecraftGameInstance _instance;
        /// <summary>
        /// Resolved in the constructor before Initialize runs. It is used as the journal location
        /// and as the directory handed to the addon task and the modpack installer.
        /// </summary>
        private DirectoryInfo _installPath = null;
        /// <summary>
        /// The project file for the requested file id. Its Id is carried in every published
        /// operation event and in the installed event.
        /// </summary>
        private ProjectFile _file = null;
        private bool _ignoreAvailableSpace = false;
        private readonly InstallSource _installSource;

        /// <summary>
        /// Creates a new instance of <see cref="ModpackInstallTask"/>.
        /// </summary>
        public ModpackInstallTask(ILogger logger,
                                  IGameInstanceScanService gameInstanceScanService,
                                  IProjectRepository projectRepository,
                                  IGameInstanceService gameInstanceService,
                                  IModpackOptionsService modpackOptionsService,
                                  IPathExService pathExService,
                                  IGameInstanceRepository gameInstanceRepository,
                                  IEventBusService eventBusService,
                                  IModpackNameSanitizer modpackNameSanitizer,
                                  IInstallJournalService installJournalService,
                                  ProjectAdapter project,
                                  int fileId,
                                  string groupId = null,
                                  string profileNameOverride = null,
                                  bool ignoreAvailableSpace = false,
                                  InstallSource installSource = InstallSource.Default,
                                  string installPath = null,
                                  string operationId = null)
            : base(projectRepository, project.ProjectId, fileId, operationId)
        {
            // Assignment order matters: ResolveInstallPath reads _project, _pathExService and
            // _modpackNameSanitizer, and Initialize reads _groupId and _installSource. All of
            // these are set before those calls.
            this._logger = logger;
            this._gameInstanceScanService = gameInstanceScanService;
            this._gameInstanceService = gameInstanceService;
            this._modpackOptionsService = modpackOptionsService;
            this._project = project;

            // The project adapter is given this task's token, so whatever reads the adapter sees
            // the same token whose flags OnCompletedAsync later updates.
            _project.SetInstallToken(Token);

            this._ignoreAvailableSpace = ignoreAvailableSpace;
            this._installSource = installSource;
            this._pathExService = pathExService;
            this._gameInstanceRepository = gameInstanceRepository;
            this._eventBusService = eventBusService;
            this._modpackNameSanitizer = modpackNameSanitizer;
            this._installJournalService = installJournalService;

            // An empty or null installPath means a new folder is chosen from settings. A non-empty
            // one is used exactly as given.
            _installPath = ResolveInstallPath(installPath);

            _groupId = groupId;

            if (!string.IsNullOrEmpty(profileNameOverride))
            {
                // The override is cleaned with the filename cleaner before it is used as the
                // profile name. A null or empty override leaves the project name to be used
                // instead.
                _profileNameOverride = FileUtility.CleanFilename(profileNameOverride);
            }

            // Initialize can throw, either because the file is unavailable or because the profile
            // name is empty, so a failed construction never yields a task. It reads
            // _profileNameOverride, so the override is assigned before it.
            Initialize();
        }

        /// <summary>
        /// Runs the whole install as a sequence of child steps. The addon task must finish first,
        /// because the modpack installer is built from the AddonInstance it returns.
        /// </summary>
        protected override async Task<object> OnRunAsync()
        {
            try
            {
                _logger.Info("Starting modpack '" + _project.Name + "' install.", null);

                // The journal is written into the install folder before any child task runs. It
                // records the task type, install source (as an int) and group id. Only the
                // successful and cancelled completion paths delete it; on error it stays in place.
                _installJournalService.WriteJournal(_installPath.FullName, new InstallJournal()
                {
                    TaskType = OperationTaskType.MinecraftModpackInstall,
                    InstallSource = (int)_installSource,
                    GroupId = _groupId
                });

                // The child task receives a separate ProjectAdapter built from the same metadata,
                // not _project itself, along with the resolved file and folder.
                var childTask = _instance.CreateAddonInstallTask(this,
                                                                 new ProjectAdapter(_project.ProjectMetadata),
                                                                 _file,
                                                                 _installPath);

                // The child result is cast directly. A result of another type throws
                // InvalidCastException, which the final catch turns into a GeneralFailure
                // InstallTaskFailedException.
                _instance.InstalledModpack = (AddonInstance) await RunChildAsync(childTask);

                // Installer options are fixed to None with the final flag false. The fourth
                // argument is null.
                var installer =
                    ModpackInstallerProvider.GetProvider(this,
                                                         _instance,
                                                         _installPath,
                                                         null,
                                                         _instance.InstalledModpack,
                                                         ModpackInstallOptions.None,
                                                         false);

                await RunChildAsync(installer);

                // Blacklisted files are removed after the modpack installer has written its files
                // and before the instance is initialized.
                await _instance.RemoveBlacklistedFilesAsync();

                _gameInstanceService.InitializeInstance(_instance);

                // A failure to write the options file is only logged. The install still completes
                // successfully without it.
                try
                {
                    _modpackOptionsService.CreateOptionsFile(_instance);
                }
                catch (Exception ex)
                {
                    _logger.Error("An error has occurred while trying to save the options.txt file. Error: " + ex.Message, null);
                }

                var result = new ModpackInstallCompletedEventArgs(_instance, ModpackInstallCode.Success, null);

                return result;
            }
            catch (OperationCanceledException)
            {
                // The exception types listed here propagate unchanged, keeping their own type and
                // any error reason they already carry for GetErrorReason and the base task.
                throw;
            }
            catch (InstallTaskFailedException)
            {
                throw;
            }
            catch (WebClientNetworkException)
            {
                throw;
            }
            catch (MinecraftForgeNetworkException)
            {
                throw;
            }
            catch (NotEnoughSpaceOnDiskException)
            {
                throw;
            }
            catch (ModFileIntegrityCheckFailedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Every other exception is classified in order: a disk-full condition first, then
                // a permission problem, and otherwise a general failure. For example, an
                // UnauthorizedAccessException that is not disk-full becomes an
                // InstallTaskFailedException with FileAccessDenied.
                if (global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(ex))
                {
                    throw new NotEnoughSpaceOnDiskException(ex.Message, OperationErrorReason.NotEnoughSpaceOnTheDisk);
                }
                else if (FileErrorHelper.IsPermissionRelated(ex))
                {
                    throw new InstallTaskFailedException(ex, OperationErrorReason.FileAccessDenied, ex.Message);
                }

                // Only the general case attaches a result: ModpackInstallCompletedEventArgs with
                // GeneralFailure and the original message. GetErrorMessage prefers that message
                // over the exception text.
                throw new InstallTaskFailedException(ex, result: new ModpackInstallCompletedEventArgs(null, ModpackInstallCode.GeneralFailure, ex.Message));
            }
        }

        /// <summary>
        /// Maps the completion reason to token flags, notifications and cleanup. Successful and
        /// Cancelled both delete the journal, Error keeps it, and any other reason only logs and
        /// sets the status title.
        /// </summary>
        protected override async Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            if (args.Reason == OperationCompletionReason.Successful)
            {
                // The token is marked inactive and complete before any notification is raised, so
                // listeners see its final state.
                Token.IsActive = false;
                Token.IsComplete = true;
                
                // No errors - remove the journal
                _installJournalService.DeleteJournal(_instance.InstallDirectory.FullName);
                
                MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, _instance.Guid.ToString(), _instance));
                PublishProjectOperationChangedEvent(ProjectOperationStatus.Completed);
                
                // The installed event carries the instance's game type, this task's ID, the
                // instance Guid, modpack project id, file id, name and profile image path.
                await _eventBusService.Publish(new ModpackInstalledEvent(_instance.GameTypeID, ID.ToString(), _instance.Guid.ToString(), _instance.ModpackProjectID, _file.Id, _instance.Name, _instance.ProfileImagePath));

                if (_project != null && _instance != null)
                {
                    // The scan is started with options (true, false, false), and the call's task
                    // is not awaited here.
                    _gameInstanceScanService.RunFullScanAsync(_instance.Guid, new GameInstanceScanOptions(true, false, false));
                }
            }
            else
            {
                _logger.Info("Cancelling modpack installation", null);
                StatusTitle = L.Minecraft_InstallTask_Step_CancellingInstall;

                // Only a cancellation removes the instance. The install folder is deleted with
                // numeric-only progress, a deletion failure is just logged, and the instance is
                // removed from the database either way. An Error completion keeps the folder and
                // database entry.
                if (_instance != null && args.Reason == OperationCompletionReason.Cancelled)
                {
                    try
                    {
                        SetStatus("Deleting Files...", "Deleting Files...");
                        await DeleteFolderAsync(_instance.InstallDirectory, null, true, null, ProgressReportType.NumericOnly, false, 100);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Failed to cleanup minecraft instance", _instance.InstallPath);
                    }

                    _instance.RemoveFromDatabase();
                }

                if (args.Reason == OperationCompletionReason.Cancelled)
                {
                    if (_instance != null)
                    {
                        // Deleted by InstallPath here, while the successful path uses
                        // InstallDirectory.FullName.
                        _installJournalService.DeleteJournal(_instance.InstallPath);
                    }

                    Token.IsActive = false;
                    Token.IsComplete = true;
                    MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, _instance.Guid.ToString(), _instance));
                    PublishProjectOperationChangedEvent(ProjectOperationStatus.Cancelled);
                }
                else if (args.Reason == OperationCompletionReason.Error)
                {
                    // Reason and message are derived from the completion args and stored on the
                    // token before the notification. The notification falls back to General when
                    // the token reason is null.
                    OperationErrorReason errorReason = GetErrorReason(args);
                    string errorMessage = GetErrorMessage(args);
                    Token.ErrorReason = errorReason;
                    Token.ErrorText = errorMessage;
                    Token.CompletionResult = OperationCompletionReason.Error;
                    Token.IsActive = false;
                    Token.IsComplete = true;
                    MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, errorMessage, _instance.Guid.ToString(), _instance, Token.ErrorReason.GetValueOrDefault(OperationErrorReason.General)));
                    PublishProjectOperationChangedEvent(ProjectOperationStatus.Failed);
                }
            }
        }

        /// <summary>
        /// A non-empty argument is used as given. Otherwise the folder is chosen under the
        /// configured InstanceRoot from the Minecraft settings, using the project name sanitized
        /// for Minecraft, through the path service's GetAvailableFolderPath.
        /// </summary>
        private DirectoryInfo ResolveInstallPath(string retryInstallPath)
        {
            string path = retryInstallPath;
            if (string.IsNullOrEmpty(retryInstallPath))
            {
                var minecraftSettings =
                    ElectronSettingsManager.Instance.GetSetting<MinecraftSettings>(s => s.MinecraftSettings);
                var folderName = _modpackNameSanitizer.Sanitize(GameId.Minecraft, _project.Name);
                path = _pathExService.GetAvailableFolderPath(minecraftSettings.InstanceRoot, folderName);
            }

            return new DirectoryInfo(path);
        }

        /// <summary>
        /// Initializes needed data to proceed with install.
        /// </summary>
        private void Initialize()
        {
            // Must run first: PublishProjectOperationChangedEvent and the instance creation below
            // both read _file.Id.
            _file = GetAddOnfile();
            if (!_file.IsAvailable)
            {
                _logger.Error("Cannot get AddonFile", null);
                // Throwing here aborts the constructor, so no task exists for an unavailable file.
                throw new ReasonException(nameof(ModpackInstallTask), "File in manifest is not available from the server");
            }

            if (_installPath != null)
            {
                // Reuse happens only when the repository returns a MinecraftGameInstance for this
                // exact full path. The reused instance skips name selection, directory creation
                // and the InstallSource and InstallOperation assignments; only its token is
                // replaced.
                if (_gameInstanceRepository.GetGameInstanceByInstallPath(_installPath.FullName) is MinecraftGameInstance
                    instance)
                {
                    // we conceded that this is the right instance
                    // if it's the wrong one, that would have been a legacy folder with an unrelated profile
                    _logger.Info($"Reusing existing instance at: {_installPath}", null);

                    _instance = instance;
                    _instance.InstallToken = Token;
                    PublishProjectOperationChangedEvent(ProjectOperationStatus.InProgress);
                    return;
                }
            }

            // The names of all existing Minecraft instances are collected, so the new profile name
            // can be checked against them by GetAvailableName.
            IEnumerable<string> instanceNames = _gameInstanceRepository
                                                .GetAllOfType<MinecraftGameInstance>()
                                                .Select(instance => instance.Name);

            // The cleaned override wins when set. For example, with no override and a project
            // named "Sky Pack", the name starts as "Sky Pack" and is then checked against the
            // existing instance names.
            string newName = _profileNameOverride ?? _project.Name;
            string name = global::Dratavo.Common.IO.Utility.GetAvailableName(instanceNames, newName);

            // An empty result is rejected before trimming. A name that is empty only after Trim is
            // not caught by this check.
            if (name.IsNullOrEmpty())
            {
                throw new Exception("Profile name cannot be empty");
            }

            name = name.Trim();

            // The resolved path may not exist yet when it was newly derived, so it is created
            // before the instance is built on it.
            if (!_installPath.Exists)
            {
                _installPath.Create();
            }

            _logger.Info($"Creating new instance at: {_installPath}", null);

            // The group id and the resolved file and folder are fixed into the new instance here.
            _instance = MinecraftGameInstance.CreateForModpack(_project.ProjectMetadata, name, _file, _installPath, _groupId);
            _instance.InstallSource = _installSource;
            // The install operation needs _instance already assigned, because BuildInstallRequest
            // reads the instance Guid and IsVanilla.
            _instance.InstallOperation = new InstallOperation(Token, BuildInstallRequest());
            // Published only after _instance is set in both branches, because the event reads
            // _instance.Guid and _instance.IsVanilla.
            PublishProjectOperationChangedEvent(ProjectOperationStatus.InProgress);
        }

        /// <summary>
        /// Builds the operation item from the current operation id, project, file and instance. A
        /// vanilla instance is reported as VanillaModpack, any other as Modpack. The Publish call
        /// is not awaited.
        /// </summary>
        private void PublishProjectOperationChangedEvent(ProjectOperationStatus status)
        {
            _eventBusService.Publish(new ProjectOperationChangedEvent(new ProjectOperationItem(OperationContext.OperationId,
                                                                                               (int)GameId.Minecraft,
                                                                                               _project.ProjectId,
                                                                                               _file.Id,
                                                                                               _project.Name,
                                                                                               status,
                                                                                               _project.ProjectMetadata?.PrimaryAuthorName,
                                                                                               _project.ProjectMetadata?.DefaultAttachment?.ThumbnailUrl,
                                                                                               _instance.Guid.ToString(),
                                                                                               _instance.IsVanilla ? ProjectType.VanillaModpack : ProjectType.Modpack,
                                                                                               null,
                                                                                               true,
                                                                                               ProjectOperationType.Install)));
        }

        /// <summary>
        /// Describes this install as a modpack-instance collection keyed by the instance Guid,
        /// classified as VanillaModpack or Modpack in the same way as the published events.
        /// </summary>
        private ProjectOperationContext BuildInstallRequest()
        {
            return new ProjectOperationContext(OperationContext.OperationId,
                                               ProjectCollection.CreateForModpackInstance(_instance.Guid.ToString()),
                                               (int)GameId.Minecraft,
                                               _project.ProjectId,
                                               _file.Id,
                                               ProjectOperationType.Install,
                                               _instance.IsVanilla ? ProjectType.VanillaModpack : ProjectType.Modpack,
                                               _project.Name,
                                               _project.ProjectMetadata?.DefaultAttachment?.ThumbnailUrl,
                                               _project.ProjectMetadata?.PrimaryAuthorName);
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. A result that is already an
        /// OperationErrorReason beats every exception check, and the CannotFindChildAddon result is
        /// only consulted when no exception type matched. Anything else stays General; for example,
        /// a GeneralFailure result with a plain exception yields General.
        /// </summary>
        private OperationErrorReason GetErrorReason(InstallTaskCompletedEventArgs args)
        {
            OperationErrorReason errorReason = OperationErrorReason.General;
            if (args.Result is OperationErrorReason)
            {
                errorReason = (OperationErrorReason)args.Result;
            }
            else if (args.Exception is IOException)
            {
                errorReason = OperationErrorReason.IOException;
            }
            else if (args.Exception is NotEnoughSpaceOnDiskException)
            {
                errorReason = OperationErrorReason.NotEnoughSpaceOnTheDisk;
            }
            else if (args.Exception is ModFileIntegrityCheckFailedException)
            {
                errorReason = OperationErrorReason.ModFileIntegrityCheckFailed;
            }
            else if (args.Exception is UnauthorizedAccessException)
            {
                errorReason = OperationErrorReason.FileAccessDenied;
            }
            else if (args.Exception is WebClientNetworkException)
            {
                errorReason = OperationErrorReason.NetworkIssue;
            }
            else if (args.Result is ModpackInstallCompletedEventArgs modpackInstallArgs)
            {
                if (modpackInstallArgs.ModpackInstallCode == ModpackInstallCode.CannotFindChildAddon)
                {
                    errorReason = OperationErrorReason.FailedToInstallModpack;
                }
            }

            return errorReason;
        }

        /// <summary>
        /// The inner exception message of an InstallTaskFailedException is preferred over the outer
        /// one. A ModpackInstallCompletedEventArgs result then overrides either, even when its
        /// message is null.
        /// </summary>
        private string GetErrorMessage(InstallTaskCompletedEventArgs args)
        {
            try
            {
                string errorMessage = null;
                if (args.Exception is InstallTaskFailedException ex && ex.InnerException != null)
                {
                    errorMessage = ex.InnerException.Message;
                }
                else if (args.Exception != null)
                {
                    errorMessage = args.Exception.Message;
                }

                if (args.Result is ModpackInstallCompletedEventArgs modpackInstallArgs)
                {
                    errorMessage = modpackInstallArgs.InstallFailureMessage;
                }

                // For example, for project 1234 a null message or the generic text in
                // kOverwriteErrorString both produce "Failed to install modpack 1234".
                if (errorMessage != null && !errorMessage.Equals(kOverwriteErrorString))
                {
                    return errorMessage;
                }
                else
                {
                    return $"Failed to install modpack {_project.ProjectId}";
                }
            }
            catch
            {
                // Reached if building the message throws, for example when reading
                // _project.ProjectId fails. The fallback text carries no project id.
                return "Failed to install modpack";
            }
        }
    }
}
