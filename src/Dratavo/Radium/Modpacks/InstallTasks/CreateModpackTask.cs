/*
 * Creates a modpack instance record and its folders for a chosen game, optionally tied to a hosted
 * project file, and reports the install through the operation repository and the event bus. The
 * constructor stores its inputs and at once calls Initialize, which builds the instance through
 * CreateModpackInstance, registers it and publishes the Queued and pending-progress events, so the
 * instance exists before the task ever runs. OnRunAsync then only makes sure the install folder
 * exists and hands back the instance. OnCompletedAsync removes the operation entry and either
 * publishes Completed plus ModpackInstalledEvent, or deletes the folder, unregisters the instance
 * and publishes Canceled or Failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Collection;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.Events.Projects.Operation;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Manifest;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Utilities;
using Dratavo.FenlaLia.Localization;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
    public class CreateModpackTask : BaseInstallTask
    {
        /// <summary>
        /// Factory signature for building this task from per-install values; the service
        /// dependencies in the constructor are not part of it.
        /// </summary>
        public delegate CreateModpackTask Factory(IInstallTask parentInstallTask,
                                                  string requestedProfileName,
                                                  IEnumerable<ProjectAuthor> authors,
                                                  string gameVersion,
                                                  int? gameVersionTypeId,
                                                  string profileImagePath,
                                                  int gameId,
                                                  string groupId,
                                                  int projectId,
                                                  int fileId,
                                                  int? latestFileId,
                                                  bool allowContentManagement,
                                                  ProgressReportType reportsStatus = ProgressReportType.None);

        readonly ILogger _logger;
        readonly IGameSpecificationsService _gameSpecificationsService;
        readonly IModpackInstanceRepository _modpackInstanceRepository;
        readonly IFileSystemService _fileSystemService;
        readonly IModSettingsService _modSettingsService;
        readonly IPathExService _pathExService;
        readonly IProjectRepository _projectRepository;
        readonly IOperationRepository _operationRepository;
        readonly string _requestedProfileName;
        readonly IEnumerable<ProjectAuthor> _requestedAuthors;
        readonly string _gameVersion;
        readonly int? _gameVersionTypeId;
        readonly string _profileImagePath;
        readonly GameId _gameId;
        readonly string _groupId;
        readonly int _projectId;
        /// <summary>
        /// Hosted file record; set only when both _projectId and _fileId are positive, otherwise it
        /// stays null and null is handed to the ModpackInstance.
        /// </summary>
        ProjectFile _file;
        readonly int _fileId;
        readonly int? _latestFileId;
        readonly bool _allowContentManagement;
        readonly IEventBusService _eventBusService;
        /// <summary>
        /// Set once by Initialize during construction; every later member reads it, and its Id is
        /// the key used in the instance repository, the operation repository and the events.
        /// </summary>
        ModpackInstance _modpackInstance;

        public CreateModpackTask(ILogger logger,
                                 IGameSpecificationsService gameSpecificationsService,
                                 IModpackInstanceRepository modpackInstanceRepository,
                                 IFileSystemService fileSystemService,
                                 IModSettingsService modSettingsService,
                                 IPathExService pathExService,
                                 IProjectRepository projectRepository,
                                 IOperationRepository operationRepository,
                                 IEventBusService eventBusService,
                                 string requestedProfileName,
                                 IEnumerable<ProjectAuthor> authors,
                                 string gameVersion,
                                 int? gameVersionTypeId,
                                 string profileImagePath,
                                 GameId gameId,
                                 string groupId,
                                 int projectId,
                                 int fileId,
                                 int? latestFileId,
                                 bool allowContentManagement)
        {
            _logger = logger;
            _gameSpecificationsService = gameSpecificationsService;
            _modpackInstanceRepository = modpackInstanceRepository;
            _fileSystemService = fileSystemService;
            _modSettingsService = modSettingsService;
            _pathExService = pathExService;
            _projectRepository = projectRepository;
            _operationRepository = operationRepository;
            _eventBusService = eventBusService;
            // The trimmed name is used both as the folder candidate and as the instance name, so "
            // Pack " and "Pack" are treated alike; a null name throws here.
            _requestedProfileName = requestedProfileName.Trim();
            _requestedAuthors = authors;
            _gameVersion = gameVersion;
            _gameVersionTypeId = gameVersionTypeId;
            _profileImagePath = profileImagePath;
            _gameId = gameId;
            _groupId = groupId;
            _projectId = projectId;
            _fileId = fileId;
            _latestFileId = latestFileId;
            _allowContentManagement = allowContentManagement;

            // Running Initialize in the constructor means the instance is created, registered and
            // announced as Queued as soon as the task object exists; any failure there makes
            // construction itself throw.
            Initialize();
        }

        protected override Task<Object> OnRunAsync()
        {
            // CreateModpackInstance already created this folder at construction time, so this only
            // recreates it if it no longer exists when the task runs.
            var installDir = new DirectoryInfo(_modpackInstance.InstallPath);
            if (!installDir.Exists)
            {
                _logger.Info("Creating modpack install path: " + _modpackInstance.InstallPath);
                installDir.Create();
            }

            // No asynchronous work happens, so a completed task carrying the instance is returned.
            return Task.FromResult<Object>(_modpackInstance);
        }

        /// <summary>
        /// Each call builds a new instance with a fresh Guid and registers it, which is why it runs
        /// once, from the constructor.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // The instance is created before it is registered and announced, because
                // PublishProgressEvent reads its id, game, name and authors.
                _modpackInstance = CreateModpackInstance();
                _modpackInstanceRepository.AddModpack(_modpackInstance, true, true);
                PublishProgressEvent();
            }
            catch (Exception exc)
            {
                // If a ReasonException is found for exc, that one is thrown instead, so callers
                // get its reason code (such as the unavailable-file code from
                // CreateModpackInstance) rather than the outer exception; otherwise the original
                // is rethrown by throw; with its stack trace kept.
                ReasonException reason = exc.GetFirstExceptionOfType<ReasonException>();
                if (reason != null)
                    throw reason;
                throw;
            }
        }

        protected override async Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            var createdModpackInstance = _modpackInstance;
            
            if (createdModpackInstance != null)
            {
                // The operation entry added in PublishProgressEvent under the instance id is
                // removed on every outcome, success or not.
                _operationRepository.Delete(createdModpackInstance.Id.ToString());
            }

            // Any reason other than Successful takes the cleanup path; Cancelled maps to the
            // Canceled status below and every other reason maps to Failed.
            if (args.Reason != OperationCompletionReason.Successful)
            {
                try
                {
                    // A failed folder delete is only logged, so the instance is still removed from
                    // the repository and the failure event is still published.
                    StatusTitle = Dratavo_Radium_Localization_L.Modpack_InstallTask_Step_CancellingInstall;
                    await DeleteFolderAsync(createdModpackInstance.InstallDirectory);
                }
                catch (Exception cleanupException)
                {
                    _logger.Error(cleanupException, "Failed to cleanup modpack instance", createdModpackInstance.InstallPath);
                }
                        
                // Unregistering undoes the AddModpack from Initialize, so a failed or cancelled
                // install leaves no instance record behind.
                _modpackInstanceRepository.RemoveModpack(createdModpackInstance.Id);

                await _eventBusService.Publish(
                    new ProjectOperationChangedEvent(new ProjectOperationItem(operationId: OperationContext.OperationId,
                                                                              gameId: (int)_modpackInstance.GameId,
                                                                              projectId: _projectId,
                                                                              fileId: _fileId,
                                                                              name: _modpackInstance?.Name,
                                                                              status: args.Reason == OperationCompletionReason.Cancelled
                                                                                                      ? ProjectOperationStatus.Canceled
                                                                                                      : ProjectOperationStatus.Failed,
                                                                              author: _modpackInstance?.Authors.FirstOrDefault()?.Name,
                                                                              profileImagePath: _modpackInstance?.ProfileImagePath,
                                                                              instanceId: _modpackInstance?.Id.ToString(),
                                                                              projectType: ProjectType.Addon,
                                                                              operationType: ProjectOperationType.Install)));
            }
            else
            {
                // On success two events go out in order, both awaited: the Completed status change
                // first, then ModpackInstalledEvent with the instance id, project, file, name and
                // image.
                await _eventBusService.Publish(
                    new ProjectOperationChangedEvent(new ProjectOperationItem(operationId: OperationContext.OperationId,
                                                                              gameId: (int)_modpackInstance.GameId,
                                                                              projectId: _projectId,
                                                                              fileId: _fileId,
                                                                              name: _modpackInstance?.Name,
                                                                              status: ProjectOperationStatus.Completed,
                                                                              author: _modpackInstance?.Authors.FirstOrDefault()?.Name,
                                                                              profileImagePath: _modpackInstance?.ProfileImagePath,
                                                                              instanceId: _modpackInstance?.Id.ToString(),
                                                                              projectType: ProjectType.Addon,
                                                                              operationType: ProjectOperationType.Install)));

                // Run modpackInstalled event before finishing install
                await _eventBusService.Publish(new ModpackInstalledEvent((int)createdModpackInstance.GameId, ID.ToString(), 
                    createdModpackInstance.Id, _projectId, _fileId, createdModpackInstance.Name, createdModpackInstance.ProfileImagePath));
            }
        }

        /// <summary>
        /// Returns the Guid string generated for the instance in CreateModpackInstance.
        /// </summary>
        public string CustomProfileId
        {
            get { return _modpackInstance.Id; }
        }

        /// This creates and returns the Modpack Instance.

        ModpackInstance CreateModpackInstance()
        {
            // Create Install Dir path
            string gameNameSubDir = Path.Combine(_modSettingsService.GetAppContentPath(), _gameSpecificationsService.GetGameSpecifications(_gameId).DefaultContentFolderName, "modpacks");
            // The parent is built with Path.Combine, e.g. app content path C:\Data and content
            // folder minecraft give C:\Data\minecraft\modpacks; a null result from
            // GetAvailableFolderPath is treated as an unusable name and fails the install with an
            // IOException inner exception.
            string installDir = _pathExService.GetAvailableFolderPath(gameNameSubDir, _requestedProfileName);
            if (installDir == null)
                throw new InstallTaskFailedException(new IOException(), message: "Invalid instance folder name");

            // Both ids must be positive for the hosted file to be fetched; with either one zero or
            // negative the lookup is skipped and the instance is created without a file.
            if (_projectId > 0 && _fileId > 0)
            {
                _file = GetAddOnfile();
                // A returned but unavailable file fails with a ReasonException carrying the
                // Error_File_Is_Unavailable code, which Initialize rethrows as is.
                if (!_file.IsAvailable)
                {
                    _logger.Error("Cannot get AddonFile");
                    throw new ReasonException(ModpackInstallCode.Error_File_Is_Unavailable.ToString(), "File in manifest is not available from the server");
                }
            }
            // Create Modpack
            _logger.Info($"Creating modpack instance '{_requestedProfileName}' at: {installDir}. Game: {_gameId}, Project Id: {_projectId}");
            // The new Guid becomes the instance id that links the instance repository, the
            // operation entry, CustomProfileId and every published event.
            var modpackInstance = new ModpackInstance(id: Guid.NewGuid().ToString(), 
                                                      name: _requestedProfileName, 
                                                      authors: _requestedAuthors, 
                                                      gameVersion: _gameVersion,
                                                      gameVersionTypeId: _gameVersionTypeId, 
                                                      profileImagePath: _profileImagePath, 
                                                      installDirectory: installDir, 
                                                      gameId: _gameId, 
                                                      projectId: _projectId, 
                                                      file: _file,
                                                      allowContentManagement: _allowContentManagement, 
                                                      groupId: _groupId,
                                                      latestFileId: _latestFileId);

            // Ensure folders exists
            _fileSystemService.CreateFolderIfNotExist(modpackInstance.InstallPath);
            // The mods folder is created together with the install folder at construction time,
            // before the task runs; on failure OnCompletedAsync deletes the whole install
            // directory.
            _fileSystemService.CreateFolderIfNotExist(modpackInstance.ModsDirectory.FullName);

            return modpackInstance;
        }

        /// <summary>
        /// Posts the fetching status, then asks the repository for the file by _projectId and
        /// _fileId; a null result throws a plain Exception naming both ids, otherwise the file's
        /// id, name and download address are logged.
        /// </summary>
        ProjectFile GetAddOnfile()
        {
            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_GetModpackFromService, "Getting modpack...");
            ProjectFile file = _projectRepository.GetAddonFileById(_projectId, _fileId, false);

            if (file == null)
                throw new Exception(String.Format("ModpackInstallTask - Unable to get file: AddonId: {0}, FileID: {1}", _projectId, _fileId));

            Logger.Info("Installing file - FileId: " + file.Id + ", FileName: " + file.FileName + ", DownloadURL: " + file.DownloadUrl);
            return file;
        }

        /// <summary>
        /// Adds the operation entry under the instance id (removed again in OnCompletedAsync), then
        /// publishes a Queued status change followed by a progress event with state 0, the pending
        /// title and the text "installing...".
        /// </summary>
        void PublishProgressEvent()
        {
            //when the mod pack installation is queued, create the operation repository entry so the UI knows about it
            _operationRepository.Add(_modpackInstance.Id, OperationContext);

            _eventBusService.Publish(new ProjectOperationChangedEvent(new ProjectOperationItem(operationId: OperationContext.OperationId,
                                                                                                gameId: (int)(_modpackInstance.GameId),
                                                                                                projectId: _projectId,
                                                                                                fileId: _fileId,
                                                                                                name: _modpackInstance?.Name,
                                                                                                status: ProjectOperationStatus.Queued,
                                                                                                author: _modpackInstance?.Authors.FirstOrDefault()?.Name,
                                                                                                profileImagePath: _modpackInstance?.ProfileImagePath,
                                                                                                instanceId: _modpackInstance?.Id.ToString(),
                                                                                                projectType: ProjectType.Addon,
                                                                                                operationType: ProjectOperationType.Install)));

            // The progress event names the target as a ProjectCollection of type Modpack keyed by
            // the instance id and takes its file id from the instance.
            _eventBusService.Publish(new ProjectOperationProgressEvent(new ProjectOperationContext(operationId: OperationContext.OperationId,
                                                                                                    projectCollection: new ProjectCollection(_modpackInstance.Id, InstanceType.Modpack),
                                                                                                    gameId: (int)(_modpackInstance.GameId),
                                                                                                    projectId: _projectId,
                                                                                                    fileId: _modpackInstance.FileId,
                                                                                                    operationType: ProjectOperationType.Install,
                                                                                                    projectType: ProjectType.Addon,
                                                                                                    name: _modpackInstance.Name,
                                                                                                    iconUrl: _modpackInstance.ProfileImagePath,
                                                                                                    author: _modpackInstance.Authors.FirstOrDefault()?.Name),
                                                                       statusText: "installing...",
                                                                       statusTitle: Dratavo_Radium_Localization_L.Status_Pending,
                                                                       state: 0));
        }
    }
}
