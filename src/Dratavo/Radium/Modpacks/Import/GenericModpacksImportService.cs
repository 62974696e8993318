/*
 * Imports a modpack whose archive has already been extracted to a temporary folder, as separate
 * steps that share state through the import task and the instance id. CreateModpackAsync reads
 * manifest.json, creates and registers a new instance folder, records the operation, announces a
 * pending import and returns the instance id. It also stores the manifest on the task, and
 * InstallProjectsAsync and ApplyManifestOverridesAsync cast it back from there, so those steps
 * need it to have run first. PublishCompletionAsync clears the operation record and reports a
 * cancelled, failed or completed import, while DeleteOnFailureAsync removes the instance through
 * the deletion service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Collection;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.Events.Projects.Operation;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Exceptions;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Events;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.Delete;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Radium.Modpacks.Models;
using Dratavo.Radium.Utilities;
using Dratavo.Extensions;

namespace Dratavo.Radium.Modpacks.Import
{
    internal class GenericModpacksImportService : IConcreteModpacksImportService
    {
        private static readonly LogCategory Logger = new LogCategory("Modpack Install Flow");

        private readonly ILogger _logger;
        private readonly IModpackTaskFactory _modpackTaskFactory;
        private readonly IModpacksDeletionService _modpacksDeletionService;
        private readonly IEventBusService _eventBusService;

        private readonly IModelMapper _modelMapper;
        private readonly IOperationRepository _operationRepository;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IFileSystemService _fileSystemService;
        private readonly IModSettingsService _modSettingsService;
        private readonly IPathExService _pathExService;
        private readonly IGameSpecificationsService _gameSpecificationsService;
        private readonly InstallTaskManager _modpackInstanceInstallTaskManager;

        /// <summary>
        /// Reports GameId.Unknown; the game used for folders and events is taken from each
        /// manifest's GameId instead.
        /// </summary>
        public GameId GameId => GameId.Unknown;

        public InstallTaskManager InstallTaskManager => _modpackInstanceInstallTaskManager;

        public GenericModpacksImportService(
            ILogger logger,
            IModpackTaskFactory modpackTaskFactory,
            IModpacksDeletionService modpacksDeletionService,
            IEventBusService eventBusService,
            IModelMapper modelMapper,
            IOperationRepository operationRepository,
            IModpackInstanceRepository modpackInstanceRepository,
            IFileSystemService fileSystemService,
            IModSettingsService modSettingsService,
            IPathExService pathExService,
            IGameSpecificationsService gameSpecificationsService,
            IInstallTaskManagerProvider installTaskManagerProvider
        )
        {
            _logger = logger;
            _modpackTaskFactory = modpackTaskFactory;
            _modpacksDeletionService = modpacksDeletionService;
            _eventBusService = eventBusService;
            _modelMapper = modelMapper;
            _operationRepository = operationRepository;
            _modpackInstanceRepository = modpackInstanceRepository;
            _fileSystemService = fileSystemService;
            _modSettingsService = modSettingsService;
            _pathExService = pathExService;
            _gameSpecificationsService = gameSpecificationsService;
            // Uses the provider's addon install task manager, and the InstallTaskManager property
            // hands out this same object.
            _modpackInstanceInstallTaskManager = installTaskManagerProvider.AddonInstallTaskManager;
        }

        /// <summary>
        /// Requires manifest.json at the root of tempFolder; sourceZip is used only for logging.
        /// The returned value is the new instance's Id, which the other steps take as instanceId to
        /// look the instance up.
        /// </summary>
        public async Task<string> CreateModpackAsync(IModpackImportTask task, DirectoryInfo tempFolder, FileInfo sourceZip)
        {
            task.SetStatus("Start installing modpack files");

            ModpackInstanceManifestModel manifest = ReadManifest(tempFolder);
            // Kept on the task because the later steps receive only the instance id and read the
            // manifest back from here, casting it to ModpackInstanceManifestModel.
            task.Manifest = manifest;

            Logger.Info($"Starting install modpack at {sourceZip.FullName}");

            var modpackGuid = Guid.NewGuid().ToString();
            // The base folder is the app content path, then the content folder of the manifest's
            // game, then "modpacks"; the manifest's numeric GameId is cast to GameId to pick the
            // game specifications.
            var installBaseDir = Path.Combine(
                _modSettingsService.GetAppContentPath(),
                _gameSpecificationsService.GetGameSpecifications((GameId)manifest.GameId).DefaultContentFolderName,
                "modpacks"
            );
            var installPath = _pathExService.GetAvailableFolderPath(installBaseDir, manifest.Name);
            var instance = BuildInstance(task, tempFolder, manifest, modpackGuid, installPath);

            // When no instance was built, the install folder is removed before failing with
            // InvalidImportFile; a failed delete is only logged, so the ReasonException is still
            // thrown.
            if (instance == null)
            {
                try
                {
                    _fileSystemService.DeleteFolder(installPath, recursive: true);
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Failed to delete modpack instance at {installPath}", installBaseDir);
                }

                throw new ReasonException(ModpackInstallCode.InvalidImportFile.ToString(), "Failed to install modpack");
            }
            // Registered with saveToDisk and publishDetectedEvent both set, before any operation
            // events go out.
            _modpackInstanceRepository.AddModpack(instance, saveToDisk: true, publishDetectedEvent: true);

            Logger.Info($"Profile created at {instance.InstallPath}");
            // The operation context is stored under the instance id; PublishCompletionAsync
            // deletes that entry when the import ends.
            _operationRepository.Add(instance.Id.ToString(), task.OperationContext);

            // Announces the import as Pending, followed by a progress event at 0; projectId is
            // passed as 0 in every operation event in this class.
            await _eventBusService.Publish(new ProjectOperationChangedEvent(new(
                operationId: task.OperationContext.OperationId,
                gameId: (int)instance.GameId,
                projectId: 0,
                fileId: instance.FileId,
                title: instance.Name,
                status: ProjectOperationStatus.Pending,
                author: manifest.Author,
                thumbnailUrl: instance.ProfileImagePath,
                instanceId: instance.Id.ToString(),
                projectType: ProjectType.Modpack,
                operationType: ProjectOperationType.Import
            )));

            await _eventBusService.Publish(new ProjectOperationProgressEvent(new(
                operationId: task.OperationContext.OperationId,
                projectCollection: new ProjectCollection(instance.Id.ToString(), Domain.Projects.InstanceType.ModpackInstance),
                gameId: (int)instance.GameId,
                projectId: 0,
                fileId: instance.FileId,
                operationType: ProjectOperationType.Import,
                projectType: ProjectType.Modpack,
                name: instance.Name,
                thumbnailUrl: instance.ProfileImagePath,
                authorName: manifest.Author
            ), "importing...", Dratavo_Radium_Localization_L.Status_Pending, 0));

            return instance.Id;
        }

        /// <summary>
        /// Looks up the instance, throwing InvalidOperationException if it is not registered, and
        /// maps the manifest's Files into install entries. It then marks the operation InProgress
        /// and awaits a child task that installs those entries into the instance, so a failure in
        /// the child comes back through this method.
        /// </summary>
        public async Task InstallProjectsAsync(IModpackImportTask task, DirectoryInfo tempFolder, IReadOnlyList<string> excludedFiles, string instanceId)
        {
            var instance = GetModpack(instanceId);
            var manifest = (ModpackInstanceManifestModel)task.Manifest;

            // The mapping runs before the try block, so an error here is not logged by this
            // method.
            ProjectToIntallInfo[] files = _modelMapper.Map<ProjectToIntallInfo[]>(manifest.Files);

            try
            {
                await _eventBusService.Publish(new ProjectOperationChangedEvent(new(
                    operationId: task.OperationContext.OperationId,
                    gameId: (int)instance.GameId,
                    projectId: 0,
                    fileId: instance.FileId,
                    title: instance.Name,
                    status: ProjectOperationStatus.InProgress,
                    author: manifest.Author,
                    thumbnailUrl: instance.ProfileImagePath,
                    instanceId: instance.Id.ToString(),
                    projectType: ProjectType.Modpack,
                    operationType: ProjectOperationType.Import
                )));

                await _eventBusService.Publish(new ProjectOperationProgressEvent(new(
                    operationId: task.OperationContext.OperationId,
                    projectCollection: new ProjectCollection(instance.Id.ToString(), Domain.Projects.InstanceType.ModpackInstance),
                    gameId: (int)instance.GameId,
                    projectId: 0,
                    fileId: instance.FileId,
                    operationType: ProjectOperationType.Import,
                    projectType: ProjectType.Modpack,
                    name: instance.Name,
                    thumbnailUrl: instance.ProfileImagePath,
                    authorName: manifest.Author
                ), "importing...", "", 0));

                // The child task gets the parent task, its operation id, the instance and the
                // mapped entries.
                var installModsToModpackTask = _modpackTaskFactory.CreateInstallProjectsToModpackTask(
                    task,
                    task.OperationContext.OperationId,
                    instance,
                    files
                );

                await task.RunChildAsync(installModsToModpackTask);
            }
            catch (Exception e)
            {
                // Logged and rethrown with a bare throw, so the caller sees the original exception
                // and stack trace.
                _logger.Error(e, "Failed to install modpack");

                throw;
            }
        }

        /// <summary>
        /// Copies the folder named by manifest.Overrides from the extracted archive into the
        /// instance folder, then deletes it from the temporary folder. A missing overrides entry, a
        /// path that leaves the temporary folder, or a folder that does not exist each end the step
        /// without error.
        /// </summary>
        public async Task ApplyManifestOverridesAsync(IModpackImportTask task, DirectoryInfo tempFolder, IReadOnlyList<string> excludedFiles, string instanceId)
        {
            var instance = GetModpack(instanceId);
            var manifest = (ModpackInstanceManifestModel)task.Manifest;

            try
            {
                if (string.IsNullOrEmpty(manifest.Overrides))
                {
                    Logger.Info("Overrides specified in manifest but no folder exists in archive...skipping");
                    return;
                }

                // Both paths go through GetFullPath so ".." segments are resolved before the
                // containment check; with a temp folder C:\t and Overrides "..\x" the target
                // becomes C:\x, fails the check and the step is skipped. A rooted Overrides value
                // replaces tempRoot in Path.Combine and is caught the same way.
                var tempRoot = Path.GetFullPath(tempFolder.FullName);
                var overridesPath = Path.GetFullPath(Path.Combine(tempRoot, manifest.Overrides));
                if (!IsWithinFolder(tempRoot, overridesPath))
                {
                    Logger.Info($"Overrides folder '{manifest.Overrides}' is outside the modpack archive...skipping");
                    return;
                }

                var overridesDirectory = new DirectoryInfo(overridesPath.PatchForLongPathSupport());
                if (!overridesDirectory.Exists)
                {
                    return;
                }

                task.SetStatus("Copying overrides...", "Copying overrides...");
                // also copy from each overrides folder to the instance
                await task.CopyFolderAsync(overridesDirectory,
                                           instance.InstallDirectory,
                                           Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CopyingOverrideMask,
                                           true, false, true,
                                           ProgressReportType.NoNumericProgress,
                                           excludedFiles: excludedFiles);
                // The overrides folder is removed from the temporary folder only after the copy
                // has finished, since the copy reads from it.
                await task.DeleteFolderAsync(overridesDirectory, null, false, false, ProgressReportType.NoNumericProgress);
            }
            catch (Exception e)
            {
                // Logged and rethrown, so a failed copy or delete still fails the step.
                Logger.Error(e, "Cannot unpack manifest items");

                throw;
            }

        }

        /// <summary>
        /// Persists the whole modpack repository synchronously and returns an already completed
        /// task.
        /// </summary>
        public Task SaveToDiskAsync(IModpackImportTask task, string instanceId)
        {
            _modpackInstanceRepository.SaveToDisk();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Tolerates a missing instance and manifest. A cancelled import is reported as Cancelled
        /// even when no instance exists; otherwise an Error reason or a missing instance gives
        /// Failed plus a ModpackInstallationFailedEvent, and only a found instance with any other
        /// reason gives Completed plus a ModpackInstalledEvent.
        /// </summary>
        public async Task PublishCompletionAsync(IModpackImportTask task, DirectoryInfo tempFolder, string instanceId, InstallTaskCompletedEventArgs args)
        {
            var instance = TryGetModpack(instanceId);
            // The as cast yields null instead of throwing when the manifest is absent or of
            // another type.
            var manifest = task.Manifest as ModpackInstanceManifestModel;

            if (instance != null)
            {
                // Removes the operation entry added in CreateModpackAsync; with no instance found
                // there is no id to delete by.
                _operationRepository.Delete(instance.Id.ToString());
            }

            if (args.Reason == OperationCompletionReason.Cancelled)
            {
                // fileId falls back from the installed file's id to the instance's FileId and
                // finally to 0 when there is no instance; the author falls back from the
                // instance's first author to the manifest's author.
                await _eventBusService.Publish(new ProjectOperationChangedEvent(new(
                    operationId: task.OperationContext.OperationId,
                    gameId: (int)(instance?.GameId ?? 0),
                    projectId: 0,
                    fileId: instance?.InstalledFile?.Id ?? instance?.FileId ?? 0,
                    title: instance?.Name,
                    status: ProjectOperationStatus.Cancelled,
                    author: instance?.Authors.FirstOrDefault()?.Name ?? manifest?.Author,
                    thumbnailUrl: instance?.ProfileImagePath,
                    instanceId: instance?.Id.ToString(),
                    projectType: ProjectType.Modpack,
                    operationType: ProjectOperationType.Import
                )));
            }
            else if (args.Reason == OperationCompletionReason.Error || instance == null)
            {
                await _eventBusService.Publish(new ProjectOperationChangedEvent(new(
                    operationId: task.OperationContext.OperationId,
                    gameId: (int)(instance?.GameId ?? 0),
                    projectId: 0,
                    fileId: instance?.InstalledFile?.Id ?? instance?.FileId ?? 0,
                    title: instance?.Name,
                    status: ProjectOperationStatus.Failed,
                    author: instance?.Authors.FirstOrDefault()?.Name ?? manifest?.Author,
                    thumbnailUrl: instance?.ProfileImagePath,
                    instanceId: instance?.Id.ToString(),
                    projectType: ProjectType.Modpack,
                    operationType: ProjectOperationType.Import
                )));

                await _eventBusService.Publish(new ModpackInstallationFailedEvent("Failed to import modpack"));
            }
            else
            {
                _logger.Info("Finished installing modpack");

                // Here the instance is known to exist, so the fallbacks to 0 and to the manifest
                // author are not used.
                await _eventBusService.Publish(new ProjectOperationChangedEvent(new(
                    operationId: task.OperationContext.OperationId,
                    gameId: (int)instance.GameId,
                    projectId: 0,
                    fileId: instance.InstalledFile?.Id ?? instance.FileId,
                    title: instance.Name,
                    status: ProjectOperationStatus.Completed,
                    author: instance.Authors.FirstOrDefault()?.Name,
                    thumbnailUrl: instance.ProfileImagePath,
                    instanceId: instance.Id.ToString(),
                    projectType: ProjectType.Modpack,
                    operationType: ProjectOperationType.Import
                )));

                // The fourth argument is instance.ProjectId, not the 0 used in the operation
                // events.
                await _eventBusService.Publish(new ModpackInstalledEvent((int)instance.GameId, task.OperationContext.OperationId, instance.Id.ToString(), instance.ProjectId, null, instance.Name, instance.ProfileImagePath));
            }
        }

        /// <summary>
        /// A null or empty id means no instance to remove, so a completed task is returned;
        /// otherwise the deletion service removes the instance under this operation id.
        /// </summary>
        public Task DeleteOnFailureAsync(IModpackImportTask task, string instanceId)
        {
            if (string.IsNullOrEmpty(instanceId))
            {
                return Task.CompletedTask;
            }

            return _modpacksDeletionService.DeleteModpackAsync(instanceId, task.OperationContext.OperationId);
        }

        /// <summary>
        /// Install exceptions keep their own install code. Any other exception is reported with
        /// ModpackInstallCode.GeneralFailure and its message.
        /// </summary>
        public InstallTaskFailedException ToInstallTaskFailedException(Exception ex)
        {
            // Both branches build completion args with a null first argument; an install exception
            // contributes only its message to the InstallTaskFailedException, while any other
            // exception is passed as the exception object itself.
            return ex is ModpackInstanceInstallException mie
               ? new InstallTaskFailedException(mie.Message, new ModpackInstanceInstallCompletedEventArgs(null, mie.ModpackInstallCode, mie.Message))
               : new InstallTaskFailedException(ex, new ModpackInstanceInstallCompletedEventArgs(null, ModpackInstallCode.GeneralFailure, ex.Message));
        }

        /// <summary>
        /// Used by steps that cannot go on without the instance: a missing id fails here with
        /// InvalidOperationException rather than with a null reference later.
        /// </summary>
        private ModpackInstance GetModpack(string instanceId)
        {
            var modpack = _modpackInstanceRepository.GetModpack(instanceId);
            if (modpack == null)
            {
                throw new InvalidOperationException($"Modpack instance {instanceId} not found in repository");
            }

            return modpack;
        }

        /// <summary>
        /// A null or empty id returns null without touching the repository; otherwise the
        /// repository's own result, which may be null, is returned.
        /// </summary>
        private ModpackInstance? TryGetModpack(string? instanceId)
        {
            if (!string.IsNullOrEmpty(instanceId))
            {
                return _modpackInstanceRepository.GetModpack(instanceId);
            }

            return null;
        }

        /// <summary>
        /// Compares case-insensitively after trimming trailing separators, so C:\t\ matches C:\t. A
        /// child must follow the root with a separator, so C:\t2 is rejected for root C:\t even
        /// though the string starts with it.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            var root = baseFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var target = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            return string.Equals(target, root, StringComparison.OrdinalIgnoreCase)
                || target.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private ModpackInstanceManifestModel ReadManifest(DirectoryInfo tempFolder)
        {
            // Reads manifest.json from the root of the extracted folder.
            return Manifest.LoadFile<ModpackInstanceManifestModel>(Path.Combine(tempFolder.FullName, "manifest.json"));
        }

        /// <summary>
        /// Creates the in-memory instance and its folders: the manifest author becomes a single
        /// author with id -1, any image folder in the archive is copied into installPath, and the
        /// profile image path is resolved against installPath. The install folder and the
        /// instance's mods folder are created if missing; the instance is not registered here.
        /// </summary>
        private ModpackInstance BuildInstance(IModpackImportTask task, DirectoryInfo tempFolder, ModpackInstanceManifestModel manifest, string guid, string installPath)
        {
            var authors = new List<ProjectAuthor>
            {
                new ProjectAuthor(-1, manifest.Author)
            };

            _logger.Info($"Creating modpack instance '{manifest.Name}' at: {installPath}. Game: {manifest.GameId}");

            task.CopyImageFolderIfExists(tempFolder.FullName, installPath);
            var imagePath = task.GetProfileImagePath(manifest.Image, installPath);
            var instance = new ModpackInstance(guid,
                                               manifest.Name,
                                               authors,
                                               manifest.GameVersion,
                                               manifest.GameVersionTypeId,
                                               imagePath,
                                               installPath,
                                               (GameId)manifest.GameId,
                                               0,
                                               null,
                                               null,
                                               true,
                                               null);

            _fileSystemService.CreateFolderIfNotExist(instance.InstallPath);
            _fileSystemService.CreateFolderIfNotExist(instance.ModsDirectory.FullName);

            return instance;
        }
    }
}
