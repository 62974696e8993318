/*
 * Imports a Minecraft modpack that has already been extracted to a temporary folder, as the
 * Minecraft half of a generic modpack import flow. CreateModpackAsync reads manifest.json, builds
 * and stores a new instance in a free folder under the configured instance root, keeps the
 * manifest on the task and returns the instance GUID. Later steps receive only the task and that
 * id string, reload the instance from the repository and read the manifest back from the task, so
 * CreateModpackAsync has to run first. InstallProjectsAsync sets the mod loader and runs the
 * modpack installer, SaveToDiskAsync finishes the install token, and PublishCompletionAsync and
 * DeleteOnFailureAsync report or undo the outcome.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Games.Minecraft.Exceptions;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Common.IO;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Games.Minecraft.Events;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.Radium.Modpacks.Import;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Operation;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;

namespace Dratavo.Games.Minecraft.Modpack.Import
{
    /// <summary>
    /// Keeps no per-import state of its own beyond injected services; everything specific to one
    /// import travels through the task and the instance id.
    /// </summary>
    internal class MinecraftModpacksImportService : IConcreteModpacksImportService
    {
        /// <summary>
        /// Static category that the import steps write their progress messages to.
        /// </summary>
        private static readonly LogCategory Logger = new LogCategory("Modpack Install Flow");
        public GameId GameId => GameId.Minecraft;
        /// <summary>
        /// Exposes the Minecraft install task manager taken from the provider at construction.
        /// </summary>
        public InstallTaskManager InstallTaskManager => _gameInstanceInstallTaskManager;

        private readonly ILogger _logger;
        private readonly IGameInstanceService _gameInstanceService;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IMinecraftInstanceService _minecraftInstanceService;
        private readonly IPathExService _pathExService;
        private readonly IFileSystemService _fileSystemService;
        private readonly IModpackNameSanitizer _modpackNameSanitizer;
        private readonly IEventBusService _eventBusService;
        private readonly InstallTaskManager _gameInstanceInstallTaskManager;

        public MinecraftModpacksImportService(
            ILogger logger,
            IGameInstanceService gameInstanceService,
            IGameInstanceRepository gameInstanceRepository,
            IMinecraftInstanceService minecraftInstanceService,
            IPathExService pathExService,
            IFileSystemService fileSystemService,
            IModpackNameSanitizer modpackNameSanitizer,
            IEventBusService eventBusService,
            IInstallTaskManagerProvider installTaskManagerProvider)
        {
            _logger = logger;
            _gameInstanceService = gameInstanceService;
            _gameInstanceRepository = gameInstanceRepository;
            _minecraftInstanceService = minecraftInstanceService;
            _pathExService = pathExService;
            _fileSystemService = fileSystemService;
            _modpackNameSanitizer = modpackNameSanitizer;
            _eventBusService = eventBusService;
            _gameInstanceInstallTaskManager = installTaskManagerProvider.MinecraftInstallTaskManager;
        }

        /// <summary>
        /// Creates and persists the Minecraft instance to the DB from a temp folder generated from a DratavoModpack
        /// </summary>
        /// <returns>Instance ID</returns>
        public async Task<string> CreateModpackAsync(IModpackImportTask task, DirectoryInfo tempFolder, FileInfo sourceZip)
        {
            Logger.Info($"Starting import of modpack at {sourceZip.FullName}");

            // ReadManifest turns parse failures into import exceptions, so a bad archive fails
            // here before any instance folder is created.
            MinecraftModpackManifest manifest = ReadManifest(tempFolder);
            // Stored on the task because InstallProjectsAsync and PublishCompletionAsync get only
            // the task and the instance id and read the manifest back from it.
            task.Manifest = manifest;

            MinecraftGameInstance instance = BuildInstance(task, tempFolder, manifest);

            // A manifest without a project ID gives 0 here, and the same 0 is reported in the
            // event below.
            instance.ChangeModpackProjectId(manifest.ProjectID.GetValueOrDefault());
            // Ties the instance to this import; the token is marked active at the end of this
            // method and cleared again in SaveToDiskAsync.
            instance.InstallToken = task.Token;
            instance.InstallSource = InstallSource.Default;
            // Persisted before the event and before returning, because every later step looks the
            // instance up in the repository by its GUID.
            instance.AddToDatabase();

            // First progress event, sent without a profile image; its project type comes from
            // IsVanilla, which InstallProjectsAsync only sets later from the mod loader.
            await _eventBusService.Publish(
                new ProjectOperationChangedEvent(new ProjectOperationItem(
                    task.OperationContext.OperationId,
                    (int)GameId.Minecraft,
                    manifest.ProjectID.GetValueOrDefault(),
                    0,
                    manifest.Name,
                    ProjectOperationStatus.InProgress,
                    manifest.Author,
                    null,
                    instance.Guid.ToString(),
                    instance.IsVanilla ? ProjectType.Mod : ProjectType.Modpack,
                    null,
                    false,
                    ProjectOperationType.Import)));

            Logger.Info("Creating new instance at: " + instance.InstallPath);

            Logger.Info("Profile created at " + instance.InstallPath);
            // Reached only after persistence and the event succeed, so an exception above leaves
            // the token inactive.
            task.Token.IsActive = true;

            // This GUID string is the instanceId that the flow passes to all the later methods.
            return instance.Guid.ToString();
        }

        public async Task InstallProjectsAsync(IModpackImportTask task, DirectoryInfo tempFolder, IReadOnlyList<string> excludedFiles, string instanceId)
        {
            // Throws InvalidOperationException if no instance with this id was stored by
            // CreateModpackAsync.
            MinecraftGameInstance instance = GetInstance(instanceId);
            // Null when the task holds no Minecraft manifest, which is why the event below falls
            // back to 0 and the instance name.
            MinecraftModpackManifest? manifest = task.Manifest as MinecraftModpackManifest;

            // A null result leaves the instance's mod loader untouched and marks the instance
            // vanilla.
            var loader = await ModLoaderRepository.Instance.ConvertFromManifestModLoaderAsync(manifest);
            if (loader != null)
            {
                instance.ChangeModLoader(loader);
            }

            instance.IsVanilla = (loader == null);
            // Writes the loader and vanilla flag to disk before the installer starts.
            instance.SaveToDisk();

            // Second progress event, now with the profile image path and the project type settled
            // by the loader check above.
            await _eventBusService.Publish(
                new ProjectOperationChangedEvent(new ProjectOperationItem(
                    task.OperationContext.OperationId,
                    (int)GameId.Minecraft,
                    manifest?.ProjectID ?? 0,
                    0,
                    manifest?.Name ?? instance.Name,
                    ProjectOperationStatus.InProgress,
                    manifest?.Author,
                    instance.ProfileImagePath,
                    instance.Guid.ToString(),
                    instance.IsVanilla ? ProjectType.Mod : ProjectType.Modpack,
                    null,
                    false,
                    ProjectOperationType.Import)));

            // excludedFiles is handed straight to the installer provider along with the extracted
            // folder.
            ModpackInstallerProvider installer = ModpackInstallerProvider.GetProvider(task, instance, tempFolder, null, null, ModpackInstallOptions.None, true, excludedFiles);
            // Awaited as a child of the import task; if it throws, the blacklist cleanup and
            // initialization below are skipped.
            await task.RunChildAsync(installer);

            // Runs after the installer so files it placed are also checked against the blacklist.
            await instance.RemoveBlacklistedFilesAsync();
            // Initialization comes last, once the loader and all files are in place.
            _gameInstanceService.InitializeInstance(instance);
        }

        /// <summary>
        /// Nothing to apply for Minecraft; always completes at once.
        /// </summary>
        public Task ApplyManifestOverridesAsync(IModpackImportTask task, DirectoryInfo tempFolder, IReadOnlyList<string> excludedFiles, string instanceId)
        {
            return Task.CompletedTask;
        }

        public Task SaveToDiskAsync(IModpackImportTask task, string instanceId)
        {
            // Throws if the instance is missing from the repository, like every step that uses
            // GetInstance.
            MinecraftGameInstance instance = GetInstance(instanceId);
            instance.SaveToDisk();
            // Clears the active flag that CreateModpackAsync set.
            task.Token.IsActive = false;

            return Task.CompletedTask;
        }

        public Task PublishCompletionAsync(IModpackImportTask task, DirectoryInfo tempFolder, string instanceId, InstallTaskCompletedEventArgs args)
        {
            // TryGetInstance because completion can be reported after a failure before any
            // instance was stored; an empty id yields null.
            MinecraftGameInstance? instance = TryGetInstance(instanceId);
            MinecraftModpackManifest? manifest = task.Manifest as MinecraftModpackManifest;
            // A null code means the instance event reports OperationErrorReason.NoError.
            ModpackImportCode? errorCode = GetErrorReasonCode(args);
            // Empty rather than null when there is no exception, as on success.
            string errorMessage = args.Exception?.Message ?? string.Empty;
            string? instanceGuid = instance?.Guid.ToString();

            // Raised for every outcome, success and cancel included, before the event-bus update.
            MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(
                this,
                new MinecraftInstanceTaskCompletedEventArgs(
                    args.Reason,
                    errorMessage,
                    instanceGuid,
                    instance,
                    errorCode is null ? OperationErrorReason.NoError : DetermineErrorReason(errorCode.Value),
                    "ImportModpackTask"));

            // Any reason other than Successful or Cancelled is reported as Failed.
            ProjectOperationStatus status = args.Reason switch
            {
                OperationCompletionReason.Successful => ProjectOperationStatus.Completed,
                OperationCompletionReason.Cancelled => ProjectOperationStatus.Cancelled,
                _ => ProjectOperationStatus.Failed,
            };

            // Final event; with no instance, IsVanilla == true is false for the null result, so
            // the type falls back to Modpack.
            return _eventBusService.Publish(
                new ProjectOperationChangedEvent(new ProjectOperationItem(
                    task.OperationContext.OperationId,
                    (int)GameId.Minecraft,
                    manifest?.ProjectID ?? 0,
                    0,
                    manifest?.Name,
                    status,
                    manifest?.Author,
                    instance?.ProfileImagePath,
                    instance?.Guid.ToString(),
                    instance?.IsVanilla == true ? ProjectType.Mod : ProjectType.Modpack,
                    null,
                    false,
                    ProjectOperationType.Import)));
        }

        public Task DeleteOnFailureAsync(IModpackImportTask task, string instanceId)
        {
            // An empty or unknown id finds nothing, and then nothing is deleted.
            var instance = TryGetInstance(instanceId);
            if (instance != null)
            {
                _minecraftInstanceService.Delete(instance);
            }
            return Task.CompletedTask;
        }

        public InstallTaskFailedException? ToInstallTaskFailedException(Exception ex)
        {
            // Returns null for Forge network exceptions, so no wrapped exception is produced for
            // them.
            if (ex is MinecraftForgeNetworkException)
            {
                return null;
            }

            // Disk-full errors are thrown rather than returned, so the caller gets
            // NotEnoughSpaceOnDiskException itself; GetErrorReasonCode later maps that type to
            // NotEnoughSpaceOnTheDisk.
            if (global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(ex))
            {
                throw new NotEnoughSpaceOnDiskException(ex.Message, OperationErrorReason.NotEnoughSpaceOnTheDisk);
            }

            if (ex is InstanceImportException importException)
            {
                // Keeps the exception's own import code; the instance id in the event args is null
                // because none is known here.
                return new InstallTaskFailedException(importException,
                    new MinecraftInstanceImportCompletedEventArgs(null, importException.ModpackImportCode, importException.Message));
            }
            else if (ex is Dratavo.Domain.Projects.Files.MissingDependencyFilesException missingFilesException)
            {
                return new InstallTaskFailedException(missingFilesException,
                    new MinecraftInstanceImportCompletedEventArgs(null, ModpackImportCode.MissingDependencyFiles, missingFilesException.Message));
            }
            else
            {
                // Any other exception becomes GeneralFailure, which DetermineErrorReason maps to
                // OperationErrorReason.General.
                return new InstallTaskFailedException(ex,
                    new MinecraftInstanceImportCompletedEventArgs(null, ModpackImportCode.GeneralFailure, ex.Message));
            }
        }

        #region Private Functions

        /// <summary>
        /// Gets the instance from the DB using the given instanceId and verifies it is loaded
        /// </summary>
        private MinecraftGameInstance GetInstance(string instanceId)
        {
            // Unlike TryGetInstance, the id is passed on without an empty check.
            MinecraftGameInstance? instance = _gameInstanceRepository.Get<MinecraftGameInstance>(instanceId);
            if (instance == null)
            {
                throw new InvalidOperationException($"Minecraft instance {instanceId} not found in repository");
            }
            return instance;
        }

        /// <summary>
        /// Gets the instance from the DB using the given instanceId, or null if not found
        /// </summary>
        private MinecraftGameInstance? TryGetInstance(string instanceId)
        {
            // A null or empty id returns null without querying the repository.
            if (!string.IsNullOrEmpty(instanceId))
            {
                return _gameInstanceRepository.Get<MinecraftGameInstance>(instanceId);
            }
            return null;
        }

        private MinecraftModpackManifest ReadManifest(DirectoryInfo tempFolder)
        {
            try
            {
                // Expects manifest.json at the root of the extracted folder; a missing or
                // unreadable file lands in the last catch.
                return Manifest.LoadFile<MinecraftModpackManifest>(Path.Combine(tempFolder.FullName, "manifest.json"));
            }
            catch (MinecraftForgeNetworkException)
            {
                // Rethrown unchanged so a network failure is not reclassified as an invalid file;
                // ToInstallTaskFailedException later handles this type.
                throw;
            }
            catch (InstanceImportException invalidManifest)
            {
                // Keeps the original import code but replaces the message with the unsupported mod
                // loader text.
                throw new InvalidImportFileException(invalidManifest, invalidManifest.ModpackImportCode, "Failed to import profile. Mod Loader id is unsupported");
            }
            catch (AggregateException agg) when (agg.InnerException != null && global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(agg.InnerException))
            {
                // Only when the aggregate's first inner exception is a disk-full error; other
                // aggregates fall through to the general catch.
                throw new NotEnoughSpaceOnDiskException(agg.InnerException.Message, OperationErrorReason.NotEnoughSpaceOnTheDisk);
            }
            catch (Exception ex)
            {
                // Every other failure is reported as an invalid import file with a generic
                // message.
                throw new InvalidImportFileException(ex, "Failed to install profile");
            }
        }

        /// <summary>
        /// Builds the instance and its folders but does not persist it; CreateModpackAsync adds it
        /// to the database.
        /// </summary>
        private MinecraftGameInstance BuildInstance(IModpackImportTask task, DirectoryInfo tempFolder, MinecraftModpackManifest manifest)
        {
            // The null-forgiving operator assumes the Minecraft settings are always present.
            MinecraftSettings settings = ElectronSettingsManager.Instance.GetSetting<MinecraftSettings>(s => s.MinecraftSettings, null)!;

            // Only the folder name is sanitized; the instance keeps the manifest's name for
            // display.
            string sanitizedName = _modpackNameSanitizer.Sanitize(GameId.Minecraft, manifest.Name);
            string availableInstancePath = _pathExService.GetAvailableFolderPath(
                settings.InstanceRoot, sanitizedName);

            // A null path fails the import before any folder is created.
            if (availableInstancePath == null)
            {
                throw new InstallTaskFailedException(new IOException(), null!, "Invalid instance folder name");
            }
            DirectoryInfo instanceFolder = new DirectoryInfo(availableInstancePath);

            // InstallDate is recorded in UTC.
            var instance = new MinecraftGameInstance(
                manifest.Name, instanceFolder.FullName,
                manifest.Minecraft.Version, 0, null, null)
            { InstallDate = DateTime.UtcNow };

            instance.SetIsUnlocked(true);

            // Create instance directories
            _fileSystemService.CreateFolderIfNotExist(instance.InstallDirectory.FullName);
            // Both folders are created here so the image copy below has a target.
            _fileSystemService.CreateFolderIfNotExist(instance.ModsDirectory.FullName);

            // When no maximum memory is configured, 0 is passed as the allocation.
            int allocatedMemory = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.MaxMemoryAllocation ?? 0, 0);
            instance.ChangeAllocatedMemory(allocatedMemory);

            // Falls back to ProjectFileReleaseType.None when no preference is stored.
            var releaseType = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.PreferredReleaseFile, ProjectFileReleaseType.None);
            instance.ChangePreferenceReleaseType(releaseType);

            // Copies the image folder from the extracted pack into the instance, then resolves the
            // manifest's image against the instance path; the path is set only if one is found.
            task.CopyImageFolderIfExists(tempFolder.FullName, instance.InstallPath);
            string? imagePath = task.GetProfileImagePath(manifest.Image, instance.InstallPath);
            if (!string.IsNullOrEmpty(imagePath))
            {
                instance.ChangeProfileImagePath(imagePath);
            }

            return instance;
        }

        private ModpackImportCode? GetErrorReasonCode(InstallTaskCompletedEventArgs args)
        {
            // Checked before the result because disk-full errors are thrown by
            // ToInstallTaskFailedException and so carry no import event args.
            if (args.Exception is NotEnoughSpaceOnDiskException)
            {
                return ModpackImportCode.NotEnoughSpaceOnTheDisk;
            }
            else if (args.Exception is Dratavo.Domain.Projects.Files.MissingDependencyFilesException)
            {
                return ModpackImportCode.MissingDependencyFiles;
            }
            else
            {
                // Null when the result is not import event args, as on success or cancel; the
                // caller then reports OperationErrorReason.NoError.
                return (args.Result as MinecraftInstanceImportCompletedEventArgs)?.ModpackImportCode;
            }
        }

        /// <summary>
        /// Maps import codes to reported reasons; for example FailedDownloadingForgeModloader
        /// becomes NetworkIssue, and unlisted codes such as GeneralFailure become General.
        /// </summary>
        private OperationErrorReason DetermineErrorReason(ModpackImportCode code)
        {
            switch (code)
            {
                case ModpackImportCode.InvalidImportFile:
                    return OperationErrorReason.MinecraftImportInvalidFile;
                case ModpackImportCode.UnsupportedImportModloader:
                    return OperationErrorReason.MinecraftUnsupportedModLoader;
                case ModpackImportCode.FailedDownloadingForgeModloader:
                    return OperationErrorReason.NetworkIssue;
                case ModpackImportCode.NotEnoughSpaceOnTheDisk:
                    return OperationErrorReason.NotEnoughSpaceOnTheDisk;
                case ModpackImportCode.MissingDependencyFiles:
                    return OperationErrorReason.MissingDependencyFiles;
                default:
                    return OperationErrorReason.General;
            }
        }

        #endregion
    }
}
