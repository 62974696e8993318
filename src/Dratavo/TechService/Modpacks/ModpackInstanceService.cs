/*
 * Creates, installs, updates, backs up, restores, imports and deletes modpack instances of two
 * kinds, and dispatches each call to the right one. ModpackInstance objects live in the modpack
 * instance repository, and MinecraftGameInstance objects live in the game instance repository.
 * Most Internal methods are single steps that an outside caller chains together, and the instance
 * id returned by a create or prepare call is the key that every later step resolves again. The
 * Minecraft update steps each run one install task through RunMcUpdateStepAsync and
 * RunMcStepAsync, which register the task's operation context under the operation id for the run
 * and remove it afterwards. Failures leave as ReasonException objects whose reason strings come
 * from OperationErrorReason, ModpackInstallCode or literals such as "Cancelled".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Collection;
using Dratavo.Domain.Events;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;
using ModpackInstallCode = Dratavo.Domain.Modpacks.ModpackInstallCode;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Create;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Projects.Processing;
using Dratavo.Domain.Settings;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Extensions;
using Dratavo.Games.Minecraft;
using Dratavo.Games.Minecraft.Events;
using Dratavo.Games.Minecraft.Exceptions;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Games.Minecraft.InstallTasks.McInstall;
using Dratavo.Games.Minecraft.InstallTasks.McUpdate;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Games.Minecraft.Modpack;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Modpacks.Delete;
using Dratavo.Radium.Modpacks.Import;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Radium.Mods;
using Dratavo.Radium.Utilities;
using Newtonsoft.Json;

namespace Dratavo.TechService.Modpacks;

/// <inheritdoc />
public class ModpackInstanceService : IModpackInstanceService
{
    /// <summary>
    ///     Reason constant emitted when a modpack backup that failed to copy could not be removed again.
    ///     If the <see cref="Dratavo.Radium.Utilities.ReasonException" /> carries this constant as its <c>Reason</c>,
    ///     the backup is still on disk in an unknown state and the caller should leave it alone rather than
    ///     restoring from it.
    /// </summary>
    public const string kBackupCleanupFailed = "BackupCleanupFailed";


    private readonly ILogger _logger;
    private readonly IModpackInstanceRepository _modpackInstanceRepository;
    private readonly IGameInstanceRepository _gameInstanceRepository;
    private readonly IGameInstanceService _gameInstanceService;
    private readonly IMinecraftInstanceService _minecraftInstanceService;
    private readonly IModpacksDeletionService _modpacksDeletionService;
    private readonly IMinecraftModpackInstallService _minecraftModpackInstallService;
    private readonly IProjectUpdateService _projectUpdateService;
    private readonly IModpackUpdateChecker _modpackUpdateChecker;
    private readonly IModLoaderRepository _modLoaderRepository;
    private readonly IModelMapper _modelMapper;
    private readonly IModpackTaskFactory _modpackInstallTaskFactory;
    private readonly IProjectRepository _projectRepository;
    private readonly IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;
    private readonly IFileSystemService _fileSystemService;
    private readonly IModSettingsService _modSettingsService;
    private readonly IPathExService _pathExService;
    private readonly IGameSpecificationsService _gameSpecificationsService;
    private readonly IOperationRepository _operationRepository;
    private readonly IModpackNameSanitizer _modpackNameSanitizer;
    private readonly IGameInstanceScanService _gameInstanceScanService;
    private readonly ISettingsRepository _settingsRepository;
    private readonly IModpackOptionsService _modpackOptionsService;
    /// <summary>
    /// Enablers keyed by game. The constructor fills this map, and the Minecraft update step that
    /// installs modpack files reads the GameId.Minecraft entry.
    /// </summary>
    private readonly Dictionary<GameId, IConcreteProjectEnabler> _projectEnablers;
    private readonly IInstalledProjectEventProcessor _installedProjectEventProcessor;
    private readonly IModpacksImportService _modpacksImportService;
    /// <summary>
    /// Searched by ImportModpackAsync, which looks for an exact GameId match first and then falls
    /// back to a strategy registered for GameId.Unknown.
    /// </summary>
    private readonly IEnumerable<IConcreteModpacksImportService> _importStrategies;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ModpackInstanceService" /> class with the specified dependencies.
    /// </summary>
    /// <param name="logger"> The logger. </param>
    /// <param name="modpackInstanceRepository"> The modpack instance repository. </param>
    /// <param name="gameInstanceRepository"> The game instance repository. </param>
    /// <param name="gameInstanceService"> The game instance service. </param>
    /// <param name="minecraftInstanceService"> The Minecraft instance service. </param>
    /// <param name="modpacksDeletionService"> The modpacks deletion service. </param>
    /// <param name="minecraftModpackInstallService"> The Minecraft modpack install service. </param>
    /// <param name="projectUpdateService"> The project update service. </param>
    /// <param name="modpackUpdateChecker"> The modpack update checker. </param>
    /// <param name="modLoaderRepository"> The mod loader repository. </param>
    /// <param name="modelMapper"> The model mapper. </param>
    /// <param name="modpackInstallTaskFactory"> The modpack install task factory. </param>
    /// <param name="projectRepository"> The project repository. </param>
    /// <param name="minecraftInstallTaskFactory"> The Minecraft install task factory. </param>
    /// <param name="fileSystemService"> The file system service. </param>
    /// <param name="modSettingsService"> The mod settings service. </param>
    /// <param name="pathExService"> The path extension service. </param>
    /// <param name="gameSpecificationsService"> The game specifications service. </param>
    /// <param name="operationRepository"> The operation repository. </param>
    /// <param name="modpackNameSanitizer"> The modpack name sanitizer. </param>
    /// <param name="gameInstanceScanService"> The game instance scan service. </param>
    /// <param name="settingsRepository"> The settings repository. </param>
    /// <param name="modpackOptionsService"> The modpack options service. </param>
    /// <param name="projectEnablers"> The project enablers. </param>
    /// <param name="installedProjectEventProcessor"> The installed project event processor. </param>
    public ModpackInstanceService(
        ILogger logger,
        IModpackInstanceRepository modpackInstanceRepository,
        IGameInstanceRepository gameInstanceRepository,
        IGameInstanceService gameInstanceService,
        IMinecraftInstanceService minecraftInstanceService,
        IModpacksDeletionService modpacksDeletionService,
        IMinecraftModpackInstallService minecraftModpackInstallService,
        IProjectUpdateService projectUpdateService,
        IModpackUpdateChecker modpackUpdateChecker,
        IModLoaderRepository modLoaderRepository,
        IModelMapper modelMapper,
        IModpackTaskFactory modpackInstallTaskFactory,
        IProjectRepository projectRepository,
        IMinecraftInstallTaskFactory minecraftInstallTaskFactory,
        IFileSystemService fileSystemService,
        IModSettingsService modSettingsService,
        IPathExService pathExService,
        IGameSpecificationsService gameSpecificationsService,
        IOperationRepository operationRepository,
        IModpackNameSanitizer modpackNameSanitizer,
        IGameInstanceScanService gameInstanceScanService,
        ISettingsRepository settingsRepository,
        IModpackOptionsService modpackOptionsService,
        IEnumerable<IConcreteProjectEnabler> projectEnablers,
        IInstalledProjectEventProcessor installedProjectEventProcessor,
        IModpacksImportService modpacksImportService,
        IEnumerable<IConcreteModpacksImportService> importStrategies)
    {
        _modpacksImportService = modpacksImportService;
        _importStrategies = importStrategies;
        _logger = logger;
        _modpackInstanceRepository = modpackInstanceRepository;
        _gameInstanceRepository = gameInstanceRepository;
        _gameInstanceService = gameInstanceService;
        _minecraftInstanceService = minecraftInstanceService;
        _modpacksDeletionService = modpacksDeletionService;
        _minecraftModpackInstallService = minecraftModpackInstallService;
        _projectUpdateService = projectUpdateService;
        _modpackUpdateChecker = modpackUpdateChecker;
        _modLoaderRepository = modLoaderRepository;
        _modelMapper = modelMapper;
        _modpackInstallTaskFactory = modpackInstallTaskFactory;
        _projectRepository = projectRepository;
        _minecraftInstallTaskFactory = minecraftInstallTaskFactory;
        _fileSystemService = fileSystemService;
        _modSettingsService = modSettingsService;
        _pathExService = pathExService;
        _gameSpecificationsService = gameSpecificationsService;
        _operationRepository = operationRepository;
        _modpackNameSanitizer = modpackNameSanitizer;
        _gameInstanceScanService = gameInstanceScanService;
        _settingsRepository = settingsRepository;
        _modpackOptionsService = modpackOptionsService;
        // ToDictionary throws ArgumentException when two enablers report the same GameId, so
        // construction fails instead of keeping one of them.
        _projectEnablers = projectEnablers.ToDictionary(enabler => enabler.GameId);
        _installedProjectEventProcessor = installedProjectEventProcessor;
    }

    #region public interface methods implementation

    /// <inheritdoc />
    public async Task<string> CreateModpackAsync(CreateModpackArgs args)
    {
        // args.GameId is an int, so it is compared with the enum cast to int. Any other game is
        // rejected before the Minecraft install service is called.
        if (args.GameId != (int)GameId.Minecraft)
        {
            throw new NotSupportedException($"createModpack only creates Minecraft profiles, got game {args.GameId}");
        }

        return await _minecraftModpackInstallService.CreateModpackAsync(args);
    }

    /// <inheritdoc />
    public async Task<DeleteInstanceFilesResult> DeleteInstanceFilesAsync(string installPath)
    {
        // Read-only attributes are cleared and the tree is polled for up to 2 seconds for locks to
        // clear. If files are still locked, InstallTaskFailedException is thrown. Both steps run
        // before the instance-root check below, so they also touch the root when it is the path
        // passed in.
        DirectoryInfo directory = new DirectoryInfo(installPath);
        FolderUtility.RemoveReadonlyAttribute(directory);
        if (!await FolderUtility.WaitUntilUnlockedRecursiveAsync(directory, TimeSpan.FromSeconds(2.0)))
        {
            throw new InstallTaskFailedException(new IOException(), null, "Files are locked, cannot delete.");
        }

        // The instance root itself is never deleted. The comparison ignores case, so
        // "C:\Games\Inst" matches "c:\games\inst". A trailing separator on only one side makes the
        // plain string comparison fail.
        string instanceRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot);
        if (installPath.Equals(instanceRoot, StringComparison.InvariantCultureIgnoreCase))
        {
            // DirectoryInfo caches Exists from its first read, so Refresh is needed before
            // reporting whether the folder is still there.
            directory.Refresh();
            return new DeleteInstanceFilesResult { Deleted = false, StillExists = directory.Exists };
        }

        // On Windows the folder is moved to the recycle bin. On every other platform
        // DeleteFolderInstallTask removes it.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            await MoveFolderToRecycleBinInstallTask.Create(null, directory).RunImmediatelyAsync();
        }
        else
        {
            await DeleteFolderInstallTask.Create(null, directory, null, false).RunImmediatelyAsync();
        }

        // Deleted only says that a removal task ran. StillExists is read again from disk
        // afterwards, so a caller can see true for both when the task left the folder in place.
        directory.Refresh();
        return new DeleteInstanceFilesResult { Deleted = true, StillExists = directory.Exists };
    }

    /// <inheritdoc />
    public Task<bool> RemoveInstanceFromStoreAsync(string modpackId)
    {
        // GetModpackInstance throws when the id exists in both repositories. Otherwise the result
        // is dispatched by runtime type, and an unknown id or any other type yields false.
        object instance = GetModpackInstance(modpackId);
        if (instance == null)
        {
            return Task.FromResult(false);
        }

        if (instance is MinecraftGameInstance minecraftInstance)
        {
            return Task.FromResult(minecraftInstance.RemoveFromDatabase());
        }

        if (instance is ModpackInstance)
        {
            // The repository is given the instance's own Id string rather than the modpackId
            // argument.
            return Task.FromResult(_modpackInstanceRepository.DeleteModpack(((InstalledProject)instance).Id.ToString()));
        }

        return Task.FromResult(false);
    }

    /// <inheritdoc />
    public Task TrimInstanceBackupsAsync(string modpackId, int instancesToKeep)
    {
        // Backups are trimmed only for MinecraftGameInstance. A ModpackInstance or an unknown id
        // completes as a no-op, and instancesToKeep is passed to the trim task unchanged.
        object instance = GetModpackInstance(modpackId);
        if (!(instance is MinecraftGameInstance mcInstance))
        {
            return Task.CompletedTask;
        }

        return _minecraftInstallTaskFactory.CreateTrimBackupsInstallTask(null, instancesToKeep, mcInstance).RunImmediatelyAsync();
    }

    /// <inheritdoc />
    public async Task CheckForUpdatesAsync(string modpackId)
    {
        // An unknown id throws. A found object that is neither of the two handled types falls
        // through the switch and nothing is checked.
        object modpackInstanceObj = GetModpackInstance(modpackId);
        if (modpackInstanceObj == null)
        {
            throw new InvalidOperationException("Modpack instance with ID " + modpackId + " not found");
        }

        switch (modpackInstanceObj)
        {
            case MinecraftGameInstance minecraftGameInstance:
                await _modpackUpdateChecker.Check(minecraftGameInstance);
                break;
            case ModpackInstance instance:
                // The update service works on a list, so the single instance is wrapped in a
                // one-element list.
                await _projectUpdateService.CheckForModpacksUpdatesAsync(new List<ModpackInstance>
                {
                    instance
                });
                break;
        }
    }

    /// <inheritdoc />
    public async Task UpdateInstalledFileAvailabilityAsync(ModpackInstance modpackInstance)
    {
        // Project records are refreshed first for every installed project id. Then (project id,
        // file id) pairs are built, their file records are fetched, and the records are indexed by
        // file id. ToDictionary throws if two returned files share an Id.
        var addonIds = modpackInstance.InstalledProjects.Select(addon => addon.ModID).ToArray();
        await _projectRepository.UpdateProjectsAsync(addonIds, false);
        var availabilityModFilePairs = GetInstanceInstalledModFilePairs(modpackInstance);
        var projectFilesEnum = await _projectRepository.GetProjectFilesAsync(availabilityModFilePairs);
        var projectFiles = projectFilesEnum.ToDictionary(x => x.Id, x => x);
        _logger.Info($"Updating game instance {modpackInstance.Id} - {modpackInstance.Name} installed files availability status");
        foreach (var addonInstance in modpackInstance.InstalledProjects)
        {
            // This pattern rejects both a null InstalledFile and an Id of zero or less. Such
            // entries keep whatever IsAvailable value they already had.
            if (addonInstance.InstalledFile is not { Id: > 0 })
            {
                _logger.Error($"Skipping mod {addonInstance.GetDebugInfo()} file availability status update. " +
                              $"since it has not installed file id");
                continue;
            }

            // A file id that the repository did not return is logged and left unchanged. It is not
            // marked unavailable.
            if (!projectFiles.TryGetValue(addonInstance.InstalledFile.Id, out var availabilityModFile))
            {
                _logger.Error($"Skipping mod {addonInstance.GetDebugInfo()} file availability status update. " +
                              $"since we can't find its mod file");
                continue;
            }

            if (availabilityModFile == null)
            {
                _logger.Warn($"ModFile: '{addonInstance.FileNameOnDisk} ({addonInstance.InstalledFile?.Id})' for Mod" +
                             $" {addonInstance.GetDebugInfo()} was not found");
            }
            else if (!availabilityModFile.IsAvailable)
            {
                _logger.Warn($"ModFile: '{addonInstance.FileNameOnDisk} ({addonInstance.InstalledFile?.Id})' for Mod" +
                             $" {addonInstance.GetDebugInfo()} is marked as unavailable");
            }
            // IsAvailable becomes true only when the file record exists and reports itself
            // available. For example, file 123 returned with IsAvailable false sets the installed
            // file to false.
            addonInstance.InstalledFile.IsAvailable = availabilityModFile != null && availabilityModFile.IsAvailable;
        }
    }

    /// <inheritdoc />
    public Task<InternalCreateInstanceResult> InternalCreateInstanceAsync(string name, int gameId, int projectId, int fileId, string gameVersion, int? gameVersionTypeId, string author, string manifestImage, string tempFolderPath)
    {
        GameId gameIdEnum = (GameId)gameId;
        string instanceId = Guid.NewGuid().ToString();
        // The folder is <app content path>/<the game's DefaultContentFolderName>/modpacks/<name as
        // returned by GetAvailableFolderPath>. The folder itself is created only after the image
        // copy below.
        string contentPath = Path.Combine(_modSettingsService.GetAppContentPath(),
            _gameSpecificationsService.GetGameSpecifications(gameIdEnum).DefaultContentFolderName, "modpacks");
        string modpacksInstallFolder =_pathExService.GetAvailableFolderPath(contentPath, name);
        // The single author is built from the author string with id -1, the same form
        // InternalCreateCustomInstanceAsync uses.
        List<ProjectAuthor> authors = [new ProjectAuthor(-1, author)];

        _logger.Info($"Creating modpack instance '{name}' at: {modpacksInstallFolder}. Game: {gameId}");

        // The temp folder's profileImage folder is copied before the image path is resolved.
        // GetProfileImagePath returns a local path only when the file already exists inside the
        // new folder.
        CopyImageFolderIfExists(tempFolderPath, modpacksInstallFolder);

        string profileImagePath = GetProfileImagePath(manifestImage, modpacksInstallFolder);

        // Project id 0 and a null project file are passed in the same positions that
        // InternalModpackInstallPrepareAsync fills with the real project id and file.
        var modpackInstance = new ModpackInstance(
            instanceId,
            name,
            authors,
            gameVersion,
            gameVersionTypeId,
            profileImagePath,
            modpacksInstallFolder,
            gameIdEnum,
            0,
            null,
            null,
            true,
            null,
            null);
        // If either folder cannot be created, the partial folder is deleted recursively and a
        // failed delete is only logged. ReasonException with GeneralFailure is then thrown, the
        // original exception is logged but not attached, and the instance is never added to the
        // repository.
        try
        {
            _fileSystemService.CreateFolderIfNotExist(modpackInstance.InstallPath);
            _fileSystemService.CreateFolderIfNotExist(modpackInstance.ModsDirectory.FullName);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to create modpack instance at " + modpacksInstallFolder, contentPath);
            try
            {
                _fileSystemService.DeleteFolder(modpacksInstallFolder, true);
            }
            catch (Exception deleteEx)
            {
                _logger.Error(deleteEx, "Failed to delete modpack instance at " + modpacksInstallFolder, contentPath);
            }

            throw new ReasonException(ModpackInstallCode.GeneralFailure.ToString(), "Failed to install modpack");
        }

        // The instance is added only after both folders exist. This method calls no SaveToDisk;
        // InternalSaveInstanceToDiskAsync is the method here that persists the repository.
        _modpackInstanceRepository.AddModpack(modpackInstance);
        _logger.Info("Profile created at " + modpackInstance.InstallPath);

        return Task.FromResult(new InternalCreateInstanceResult
        {
            Id = modpackInstance.Id.ToString(),
            InstallPath = modpackInstance.InstallPath,
            ProfileImagePath = modpackInstance.ProfileImagePath,
            FileId = modpackInstance.FileId,
        });
    }

    /// <inheritdoc />
    public Task InternalSaveInstanceToDiskAsync()
    {
        // The repository is saved synchronously, and an already completed task is returned.
        _modpackInstanceRepository.SaveToDisk();
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task InternalDeleteInstanceAsync(string instanceId, string operationId)
    {
        // A null or empty id, or an id found in neither repository, makes this a silent no-op.
        if (string.IsNullOrEmpty(instanceId))
        {
            return;
        }
        // GetInstanceForCleanup checks the modpack repository first and does not throw on an id
        // present in both repositories, unlike GetModpackInstance. Cleanup therefore still runs
        // for such an id.
        object instance = GetInstanceForCleanup(instanceId);
        if (instance == null)
        {
            return;
        }

        if (instance is MinecraftGameInstance minecraftGameInstance)
        {
            // The true argument sits where DeleteModpackAsync passes deleteBackups, so this path
            // also removes the instance's backups. The call is synchronous.
            _minecraftInstanceService.Delete(minecraftGameInstance, true, operationId);
            return;
        }
        if (instance is ModpackInstance)
        {
            await _modpacksDeletionService.DeleteModpackAsync(instanceId, operationId);
        }
    }

    /// <inheritdoc />
    public async Task InstallProjectsBatchAsync(string modpackId, string operationId, ProjectToIntallInfo[] files)
    {
        // A missing modpack throws before any task is built. Null files become an empty array, so
        // the task always gets a non-null list.
        var modpack = _modpackInstanceRepository.GetModpack(modpackId) ??
                      throw new InvalidOperationException($"Modpack instance {modpackId} not found");
        var task = _modpackInstallTaskFactory.CreateInstallProjectsToModpackTask(null, operationId, modpack, files ?? []);
        // The operation context is registered only when an id is given. The finally block removes
        // it whatever the outcome.
        var hasOperation = !string.IsNullOrEmpty(operationId);
        if (hasOperation)
        {
            _operationRepository.Add(operationId, task.OperationContext);
        }

        try
        {
            await task.RunImmediatelyAsync();
        }
        catch (OperationCanceledException ex)
        {
            // Cancellation becomes reason "Cancelled", and a disk-full failure becomes
            // NotEnoughSpaceOnTheDisk. Any other exception leaves unchanged. A cancellation is
            // caught by the first clause before the disk-full filter is evaluated.
            throw new ReasonException(ex, "Cancelled", ex.Message);
        }
        catch (Exception ex) when (ex is NotEnoughSpaceOnDiskException || Utility.IsExceptionIsDiskFull(ex))
        {
            throw new ReasonException(ex, OperationErrorReason.NotEnoughSpaceOnTheDisk.ToString(), ex.Message);
        }
        finally
        {
            if (hasOperation)
            {
                _operationRepository.TryRemove(operationId, out var _);
            }
        }
    }

    #endregion

    #region Modpack Install & Import methods

    /// <inheritdoc />
    public Task<ResolveMcInstancePathsResult> InternalResolveMcInstancePathsAsync(string tempFolderPath, string sanitizedName, string manifestImage)
    {
        // The new folder goes under the InstanceRoot setting. A null or empty result from
        // GetAvailableFolderPath throws before anything is created.
        string instanceRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot);
        string newInstanceFolderPath = _pathExService.GetAvailableFolderPath(instanceRoot, sanitizedName);
        if (string.IsNullOrEmpty(newInstanceFolderPath))
        {
            throw new InstallTaskFailedException(new IOException(), null, "Invalid instance folder name");
        }

        // The folder is created here so that the image copy and the instance created later by
        // InternalCreateMcInstanceAsync have their target.
        _fileSystemService.CreateFolderIfNotExist(newInstanceFolderPath);

        CopyImageFolderIfExists(tempFolderPath, newInstanceFolderPath);

        // A relative manifest image path is resolved against the new folder after the copy. A web
        // URL is returned unchanged, and anything else that is missing yields null.
        string profileImagePath = GetProfileImagePath(manifestImage, newInstanceFolderPath);

        return Task.FromResult(new ResolveMcInstancePathsResult
        {
            InstallPath = newInstanceFolderPath,
            ProfileImagePath = profileImagePath,
        });
    }

    /// <inheritdoc />
    public Task<CreateMcInstanceResult> InternalCreateMcInstanceAsync(
        string name,
        string installPath,
        string mcVersion,
        int projectId,
        string profileImagePath,
        string manifestJson)
    {
        // The new instance gets a UTC install date and is unlocked. Its folders are created before
        // it is registered with AddToDatabase at the end.
        MinecraftGameInstance mcInstance = new MinecraftGameInstance(name, installPath, mcVersion, projectId, null, null)
        {
            InstallDate = DateTime.UtcNow,
        };
        mcInstance.SetIsUnlocked(true);

        _fileSystemService.CreateFolderIfNotExist(mcInstance.InstallDirectory.FullName);
        _fileSystemService.CreateFolderIfNotExist(mcInstance.ModsDirectory.FullName);

        // A null MaxMemoryAllocation setting is passed as 0.
        mcInstance.ChangeAllocatedMemory(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.MaxMemoryAllocation ?? 0));
        mcInstance.ChangePreferenceReleaseType(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.PreferredReleaseFile));

        if (!string.IsNullOrEmpty(profileImagePath))
        {
            mcInstance.ChangeProfileImagePath(profileImagePath);
        }

        mcInstance.ChangeModpackProjectId(projectId);

        // The manifest is optional. When parsing fails the exception is only logged, and the
        // instance is still added with no manifest.
        if (!string.IsNullOrEmpty(manifestJson))
        {
            try
            {
                mcInstance.Manifest = Manifest.LoadJson<MinecraftModpackManifest>(manifestJson);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"Could not parse the manifest of imported instance '{name}'; creating it without one, the installer reads manifest.json itself");
            }
        }

        // AddToDatabase runs last, after folders, settings and manifest are set. The returned Guid
        // is the id that later Internal calls pass to GetMcInstance.
        mcInstance.AddToDatabase();

        return Task.FromResult(new CreateMcInstanceResult
        {
            Id = mcInstance.Guid.ToString()
        });
    }

    /// <inheritdoc />
    public async Task<ResolveModLoaderVersionResult> InternalResolveModLoaderVersionAsync(
        string instanceId,
        string mcVersion,
        List<ManifestModLoaderEntry> manifestModLoaders)
    {
        // GetMcInstance throws InvalidOperationException when the id is not in the game instance
        // repository.
        MinecraftGameInstance mcInstance = GetMcInstance(instanceId);

        // A minimal manifest holding only the game version and loader entries is built so that the
        // repository's manifest converter can be reused. A null loader list becomes an empty one.
        MinecraftModpackManifest manifest = new MinecraftModpackManifest
        {
            Minecraft = new MinecraftModpackManifestGameSettings
            {
                Version = mcVersion,
                ModLoaders = (manifestModLoaders ?? new List<ManifestModLoaderEntry>())
                    .Select(e => new MinecraftModpackManifestModloader { ID = e.Id, Primary = e.Primary })
                    .ToList(),
            }
        };

        try
        {
            MinecraftModLoaderVersion modLoaderVersion = await ModLoaderRepository.Instance.ConvertFromManifestModLoaderAsync(manifest);
            // When the converter returns null, the loader is left unchanged and the instance is
            // marked vanilla. Otherwise the loader is set and IsVanilla becomes false.
            if (modLoaderVersion != null)
            {
                mcInstance.ChangeModLoader(modLoaderVersion);
            }

            mcInstance.IsVanilla = modLoaderVersion == null;
            // SaveToDisk sits inside the try block, so a disk error is classified like a
            // conversion error.
            mcInstance.SaveToDisk();
            return new ResolveModLoaderVersionResult
            {
                Version = modLoaderVersion?.Name,
                IsVanilla = mcInstance.IsVanilla,
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The exception filter lets OperationCanceledException escape unwrapped. Everything
            // else becomes a ReasonException whose reason comes from ClassifyImportError.
            throw new ReasonException(ex, ClassifyImportError(ex).ToString(), ex.Message);
        }
    }

    /// <inheritdoc />
    public Task InternalSetInstanceInstallActiveAsync(string instanceId, bool active)
    {
        // Only the in-memory flag is changed. Nothing is saved here.
        MinecraftGameInstance mcInstance = GetMcInstance(instanceId);
        mcInstance.IsExternalInstallActive = active;
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task InternalRunModpackInstallerForImportAsync(string instanceId, string operationId, string tempDir, string[] excludedFiles)
    {
        MinecraftGameInstance mcInstance = GetMcInstance(instanceId);
        DirectoryInfo tempFolder = new DirectoryInfo(tempDir);

        // The installer reads from tempDir and skips excludedFiles. A null provider throws before
        // any operation is registered or the token is touched.
        ModpackInstallerProvider modpackInstaller = ModpackInstallerProvider.GetProvider(
            null,
            mcInstance,
            tempFolder,
            null,
            null,
            default,
            true,
            excludedFiles);

        if (modpackInstaller == null)
        {
            throw new InvalidOperationException($"No modpack installer provider found for instance {instanceId}. Check that the manifest file exists and has a supported type.");
        }

        // With an operation id, the installer's context is registered, and the instance gets an
        // InstallOperation for an Import of its ModpackProjectID with file id 0.
        bool hasOperation = !string.IsNullOrEmpty(operationId);
        if (hasOperation)
        {
            _operationRepository.Add(operationId, modpackInstaller.OperationContext);
            mcInstance.InstallOperation = new InstallOperation(modpackInstaller.Token, McOperationRequest(mcInstance, operationId, mcInstance.ModpackProjectID, 0, ProjectOperationType.Import));
        }

        // The token is marked active only for the run. The finally block resets it even on failure
        // or cancellation.
        modpackInstaller.Token.IsActive = true;
        try
        {
            // The steps run in order: the installer, then removal of blacklisted files, then
            // InitializeInstance. A failure in any of them skips the later ones.
            await modpackInstaller.RunImmediatelyAsync();
            await mcInstance.RemoveBlacklistedFilesAsync();
            _gameInstanceService.InitializeInstance(mcInstance);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            throw new ReasonException(ex, ClassifyImportError(ex).ToString(), ex.Message);
        }
        finally
        {
            modpackInstaller.Token.IsActive = false;
            if (hasOperation)
            {
                _operationRepository.TryRemove(operationId, out _);
            }
        }
    }

    /// <inheritdoc />
    public Task InternalMcSaveInstanceToDiskAsync(string instanceId)
    {
        MinecraftGameInstance mcInstance = GetMcInstance(instanceId);
        try
        {
            // Save errors other than cancellation are wrapped with a reason from
            // ClassifyImportError.
            mcInstance.SaveToDisk();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            throw new ReasonException(ex, ClassifyImportError(ex).ToString(), ex.Message);
        }

        // The scan runs only when PhasingSettings exists and MinecraftLocalMods is true, and a
        // null PhasingSettings counts as false. The scan task is started without being awaited, so
        // this method completes before the scan does.
        if (_settingsRepository.PhasingSettings?.MinecraftLocalMods ?? false)
        {
            _gameInstanceScanService.RunFullScanAsync(
                mcInstance.Guid,
                new GameInstanceScanOptions(true, false, false));
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// The first matching check wins. For example, an InstanceImportException that
    /// Utility.IsExceptionIsDiskFull reports as disk-full yields NotEnoughSpaceOnTheDisk, not the
    /// reason mapped from its import code.
    /// </summary>
    private static OperationErrorReason ClassifyImportError(Exception ex)
    {
        if (Utility.IsExceptionIsDiskFull(ex))
        {
            return OperationErrorReason.NotEnoughSpaceOnTheDisk;
        }
        if (ex is MissingDependencyFilesException)
        {
            return OperationErrorReason.MissingDependencyFiles;
        }
        if (ex is InstanceImportException importException)
        {
            return MapModpackImportCode(importException.ModpackImportCode);
        }
        return OperationErrorReason.General;
    }

    /// <summary>
    /// Only three codes map to a specific reason. MissingZipFile, InstanceAlreadyExists and any
    /// unlisted code all report General.
    /// </summary>
    private static OperationErrorReason MapModpackImportCode(ModpackImportCode code)
    {
        switch (code)
        {
            case ModpackImportCode.DependencyMissingLicenseKey: return OperationErrorReason.SatisfySubscriptionRequired;
            case ModpackImportCode.ModpackExpired: return OperationErrorReason.ModpackExpired;
            case ModpackImportCode.MissingZipFile: return OperationErrorReason.General;
            // An existing instance is reported under the general reason.
            case ModpackImportCode.InstanceAlreadyExists: return OperationErrorReason.General;
            case ModpackImportCode.UnavailableFile: return OperationErrorReason.MissingDependencyFiles;
            default: return OperationErrorReason.General;
        }
    }

    #endregion

    #region Instance Library mutation methods

    /// <inheritdoc />
    public Task<GetAvailableInstancePathResult> InternalGetAvailableInstancePathAsync(int gameId, string parentDir, string name)
    {
        // The name is sanitized for the given game, then passed to GetAvailableFolderPath under
        // parentDir. Nothing is created on disk, and a null path throws with an IOException
        // inside.
        string sanitized = _modpackNameSanitizer.Sanitize((GameId)gameId, name);
        string path = _pathExService.GetAvailableFolderPath(parentDir, sanitized);
        if (path == null)
        {
            throw new InvalidOperationException("Invalid instance folder name", new IOException());
        }
        return Task.FromResult(new GetAvailableInstancePathResult { Path = path });
    }

    /// <inheritdoc />
    public Task InternalDuplicateMcInstanceFileAsync(string sourceInstallPath, string destInstallPath, string name)
    {
        // Only minecraftinstance.json is duplicated here. The destination folder must already
        // exist, because File.WriteAllText throws DirectoryNotFoundException otherwise. Long-path
        // patching applies only on Windows.
        bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        string sourceFilePath = Path.Combine(sourceInstallPath, "minecraftinstance.json");
        sourceFilePath = isWindows ? sourceFilePath.PatchForLongPathSupport() : sourceFilePath;
        var sourceFile = new FileInfo(sourceFilePath);
        if (!sourceFile.Exists)
        {
            throw new InvalidOperationException("Unable to duplicate instance settings file. instance settings file not exists.");
        }

        // The read is retried through Retry.Do with a one-second value, and the string argument
        // names the call site.
        string sourceInstanceText = Retry.Do<string>(() => FileEx.ReadAllText(sourceFile.FullName), TimeSpan.FromSeconds(1.0), $"{nameof(ModpackInstanceService)}.{nameof(InternalDuplicateMcInstanceFileAsync)} -> {nameof(FileEx)}.{nameof(FileEx.ReadAllText)}");
        // The copy goes from the database model to the domain instance via InitAfterLoadFromDisk,
        // and then back to a database model serialized as compact JSON.
        var sourceDbModel = JsonConvert.DeserializeObject<MinecraftGameInstanceLocalDatabaseModel>(sourceInstanceText);
        MinecraftGameInstance sourceInstance = _modelMapper.Map<MinecraftGameInstance>(sourceDbModel);
        if (sourceInstance == null)
        {
            throw new InvalidOperationException("Unable to serialize MinecraftGameInstance from sourceLocalDatabaseInstance. Serialized value is null.");
        }
        sourceInstance.InitAfterLoadFromDisk();

        // Only the name is changed in between. Every other value is whatever the two mappings
        // carry across.
        sourceInstance.Name = name;
        var destinationDbModel = _modelMapper.Map<MinecraftGameInstanceLocalDatabaseModel>(sourceInstance);
        string destinationSettingsFile = JsonConvert.SerializeObject(destinationDbModel, Formatting.None);
        if (string.IsNullOrEmpty(destinationSettingsFile))
        {
            throw new InvalidOperationException("Unable to serialize duplicate instance settings file. Serialized value is null.");
        }

        string destFilePath = Path.Combine(destInstallPath, "minecraftinstance.json");
        destFilePath = isWindows ? destFilePath.PatchForLongPathSupport() : destFilePath;
        // File.WriteAllText overwrites an existing file at the destination.
        File.WriteAllText(destFilePath, destinationSettingsFile);
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task<ImportMcInstanceFromPathResult> InternalImportMcInstanceFromPathAsync(string installPath)
    {
        // After the import, the instance is found again by its install path. A missing instance,
        // or one that is not a MinecraftGameInstance, throws.
        await _minecraftInstanceService.ImportInstanceAsync(new DirectoryInfo(installPath));
        MinecraftGameInstance imported = _gameInstanceRepository.GetGameInstanceByInstallPath(installPath) as MinecraftGameInstance;
        if (imported == null)
        {
            throw new InvalidOperationException("Failed to import Minecraft instance from " + installPath);
        }

        return new ImportMcInstanceFromPathResult { InstanceId = imported.Guid.ToString() };
    }

    #endregion

    #region Minecraft modpack update pipeline methods

    /// <inheritdoc />
    public async Task<McUpdatePrepareResult> InternalMcUpdatePrepareAsync(string instanceId, int fileId)
    {
        // Updating requires an installed modpack record, whose ModID supplies the project id.
        MinecraftGameInstance instance = GetMcInstance(instanceId);
        if (instance.InstalledModpack == null)
        {
            throw new NullReferenceException("Unable to update modpack. InstalledModpack is not set");
        }

        // A negative fileId means "use the instance's UpdateFileID". For example, -1 with
        // UpdateFileID 4567 gives 4567, while 0 is kept and then rejected below.
        fileId = fileId < 0 ? instance.UpdateFileID : fileId;
        int projectId = instance.InstalledModpack.ModID;
        if (projectId <= 0)
        {
            throw new ArgumentNullException("addonId");
        }

        if (fileId <= 0)
        {
            throw new ArgumentNullException(nameof(fileId));
        }

        // Only locally known data is read. A null project falls back to the instance's name, a
        // null author, and the instance's ProfileImagePath as thumbnail.
        Project project = await _projectRepository.GetProjectByIdAsync(projectId, fetchFromService: false, forceUpdate: false);
        // FileName is taken from the project's cached files first. Only when that gives null is
        // the repository queried, with a two-second limit, and it ends as null if both fail.
        return new McUpdatePrepareResult
        {
            FileId = fileId,
            ProjectId = projectId,
            Title = project?.Name ?? instance.Name,
            Author = project?.PrimaryAuthorName,
            ThumbnailUrl = McThumbnailUrl(project, instance.ProfileImagePath),
            FileName = McUpdateCachedFileName(project, fileId) ?? await McUpdateLookedUpFileNameAsync(projectId, fileId),
            IsVanilla = instance.IsVanilla,
        };
    }

    /// <inheritdoc />
    public Task InternalMcUpdateGetAddonFileAsync(string instanceId, string operationId, int fileId)
    {
        MinecraftGameInstance mcInstance = GetMcInstance(instanceId);
        // Each update step resolves the instance, builds one install task and runs it through
        // RunMcUpdateStepAsync as an Update operation for the installed modpack's ModID and this
        // fileId.
        return RunMcUpdateStepAsync(mcInstance, operationId, fileId,
            new GetAddonFileInstallTask(null, _projectRepository, mcInstance, fileId));
    }

    /// <inheritdoc />
    public Task InternalMcUpdateBackupInstanceAsync(string instanceId, string operationId, int fileId, bool backupInstance)
    {
        MinecraftGameInstance mcInstance = GetMcInstance(instanceId);
        return RunMcUpdateStepAsync(mcInstance, operationId, fileId,
            new BackupInstanceInstallTask(null, _minecraftInstallTaskFactory, mcInstance, backupInstance));
    }

    /// <inheritdoc />
    public async Task<McUpdateInstalledPackProjects> InternalMcUpdateReadInstalledPackProjectsAsync(string instanceId, string operationId, int fileId)
    {
        MinecraftGameInstance instance = GetMcInstance(instanceId);
        // The step's untyped result is cast to the pack description that
        // InternalMcUpdateInstallModpackAsync later takes as installedPack.
        return (McUpdateInstalledPackProjects)await RunMcUpdateStepAsync(instance, operationId, fileId,
            new ReadInstalledPackProjectsInstallTask(null, instance));
    }

    /// <inheritdoc />
    public Task InternalMcUpdateDeleteOverridesAsync(string instanceId, string operationId, int fileId)
    {
        MinecraftGameInstance mcInstance = GetMcInstance(instanceId);
        return RunMcUpdateStepAsync(mcInstance, operationId, fileId,
            new DeleteOverridesInstallTask(null, mcInstance));
    }

    /// <inheritdoc />
    public Task InternalMcUpdateInstallAddonAsync(string instanceId, string operationId, int fileId)
    {
        MinecraftGameInstance mcInstance = GetMcInstance(instanceId);
        return RunMcUpdateStepAsync(mcInstance, operationId, fileId,
            new InstallModpackAddonInstallTask(null, _projectRepository, mcInstance, fileId));
    }

    /// <inheritdoc />
    public Task InternalMcUpdateInstallModpackAsync(string instanceId, string operationId, int fileId, McUpdateInstalledPackProjects installedPack, bool replaceExistingWorlds)
    {
        MinecraftGameInstance mcInstance = GetMcInstance(instanceId);
        // The dictionary indexer throws KeyNotFoundException if no enabler was registered for
        // GameId.Minecraft.
        return RunMcUpdateStepAsync(mcInstance, operationId, fileId,
            new InstallModpackFilesInstallTask(null, mcInstance, installedPack, _projectEnablers[GameId.Minecraft], replaceExistingWorlds));
    }

    /// <inheritdoc />
    public Task InternalMcUpdateApplyMetadataAsync(string instanceId, string operationId, int fileId)
    {
        MinecraftGameInstance mcInstance = GetMcInstance(instanceId);
        // Marking this step as the last one skips the cancellation check after it, so a cancel
        // requested while metadata is applied does not fail the finished step.
        return RunMcUpdateStepAsync(mcInstance, operationId, fileId,
            new ApplyMetadataInstallTask(null, mcInstance, fileId), isLastStep: true);
    }

    /// <inheritdoc />
    public Task InternalMcUpdateCompleteAsync(string instanceId, OperationCompletionReason reason)
    {
        MinecraftGameInstance mcInstance = GetMcInstance(instanceId);
        // A failed or cancelled update is only logged. The full scan below is started for every
        // reason and is not awaited.
        if (reason != OperationCompletionReason.Successful)
        {
            _logger.Warn($"Modpack update did not complete. Reason: {reason}, " +
                         $"InstancePath: " + mcInstance.InstallPath);
        }
        _gameInstanceScanService.RunFullScanAsync(
            mcInstance.Guid,
            new GameInstanceScanOptions(true, false, false));
        return Task.CompletedTask;
    }

    #endregion

    #region Minecraft modpack install methods

    /// <inheritdoc />
    public async Task<McInstallPrepareResult> InternalMcInstallPrepareAsync(int projectId, int fileId, string installPath, InstallSource installSource)
    {
        // This prepare step may fetch from the service. A null project throws ReasonException with
        // reason "ModpackNotFound".
        Project project = await _projectRepository.GetProjectByIdAsync(projectId, fetchFromService: true, forceUpdate: false);
        if (project == null)
        {
            throw new ReasonException("ModpackNotFound", $"Modpack id: {projectId} does not exist in the database");
        }

        // A negative fileId selects the project's DefaultFileId; for example, -1 becomes the
        // default file. A fileId of 0 is kept and throws below.
        fileId = (fileId < 0) ? project.DefaultFileId : fileId;
        if (project.Id <= 0)
        {
            throw new ArgumentNullException("addonId");
        }

        if (fileId <= 0)
        {
            throw new ArgumentNullException(nameof(fileId));
        }

        MinecraftSettings minecraftSettings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings);
        // With no install path, a folder name is derived from the sanitized project name under
        // InstanceRoot via GetAvailableFolderPath. A given path is used as is.
        DirectoryInfo installDirectory = new DirectoryInfo(string.IsNullOrEmpty(installPath)
            ? _pathExService.GetAvailableFolderPath(minecraftSettings.InstanceRoot, _modpackNameSanitizer.Sanitize(GameId.Minecraft, project.Name))
            : installPath);

        // FetchMcModpackFile throws a plain Exception when the file is missing. A file that exists
        // but is not available throws ReasonException with UnableToRetrieveAddonFile.
        ProjectFile projectFile = FetchMcModpackFile(project.Id, fileId);
        _logger.Info("Installing file - FileId: " + projectFile.Id + ", FileName: " + projectFile.FileName + ", DownloadURL: " + projectFile.DownloadUrl);
        if (!projectFile.IsAvailable)
        {
            _logger.Error("Cannot get AddonFile");
            throw new ReasonException(ModpackInstallCode.UnableToRetrieveAddonFile.ToString(), "File in manifest is not available from the server");
        }

        // A MinecraftGameInstance already registered at the same full path is reused. Otherwise a
        // new one is created, and a non-Minecraft instance at that path counts as none because of
        // the as-cast.
        MinecraftGameInstance instance = _gameInstanceRepository.GetGameInstanceByInstallPath(installDirectory.FullName) as MinecraftGameInstance;
        if (instance != null)
        {
            _logger.Info("Reusing existing instance at: " + installDirectory);
        }
        else
        {
            instance = CreateMcModpackInstance(project, projectFile, installDirectory, installSource);
        }

        return new McInstallPrepareResult
        {
            InstanceId = instance.Guid.ToString(),
            InstallPath = installDirectory.FullName,
            ProjectId = project.Id,
            FileId = projectFile.Id,
            IsVanilla = instance.IsVanilla,
            Title = project.Name,
            Author = project.PrimaryAuthorName,
            ThumbnailUrl = McThumbnailUrl(project, project.DefaultAttachment?.ThumbnailUrl),
            FileName = projectFile.FileName,
        };
    }

    /// <inheritdoc />
    public async Task<McInstallModpackResult> InternalMcInstallModpackAsync(string instanceId, string operationId, int projectId, int fileId)
    {
        MinecraftGameInstance instance = GetMcInstance(instanceId);
        // This is a synchronous fetch that may reach the service. A null project throws
        // ReasonException with reason "General".
        Project project = _projectRepository.GetProjectById(projectId, fetchFromService: true, forceUpdate: false);
        if (project == null)
        {
            throw new ReasonException("General", $"Modpack id: {projectId} does not exist in the database");
        }

        InstallModpackInstallTask step = new InstallModpackInstallTask(null, _projectRepository, _gameInstanceService,
            _modpackOptionsService, instance, project, fileId, operationId);
        ProjectOperationContext request = McOperationRequest(instance, operationId, projectId, fileId, ProjectOperationType.Install,
            project.Name, project.DefaultAttachment?.ThumbnailUrl, project.PrimaryAuthorName);

        try
        {
            // The install is run as the last step, so no cancellation check follows it inside
            // RunMcStepAsync.
            await RunMcStepAsync(instance, operationId, step, request, isLastStep: true);
        }
        catch (Exception ex)
        {
            ReasonException failure = McInstallFailure.ToReasonException(ex, projectId);
            // A policy failure carries a reason the install pipeline's classification does not preserve,
            // so record it on the operation before the error surfaces.
            if (failure is McInstallFailure installFailure)
            {
                step.Token.ErrorReason = installFailure.ErrorReason;
                step.Token.ErrorText = installFailure.Message;
                step.Token.CompletionResult = OperationCompletionReason.Error;
            }
            throw failure;
        }
        finally
        {
            // The token is marked inactive and complete on success, failure and cancellation
            // alike.
            step.Token.IsActive = false;
            step.Token.IsComplete = true;
        }

        return new McInstallModpackResult
        {
            Name = instance.Name,
            ProfileImagePath = instance.ProfileImagePath,
            ModpackProjectId = instance.ModpackProjectID,
        };
    }

    /// <inheritdoc />
    public async Task InternalMcInstallCancelCleanupAsync(string instanceId)
    {
        // An unknown id, or one not of type MinecraftGameInstance, returns without doing anything.
        if (!_gameInstanceRepository.TryGet(instanceId, out MinecraftGameInstance instance))
        {
            return;
        }

        _logger.Info("Cancelling modpack installation");

        // The flag is set to true and is not reset in this method, because the instance is removed
        // from the database at the end.
        instance.IsExternalInstallActive = true;

        DeleteFolderInstallTask step = DeleteFolderInstallTask.Create(null, instance.InstallDirectory, null, true, ProgressReportType.None);
        step.Token.StatusTitle = Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CancellingInstall;
        step.Token.SetStatus("Deleting Files...", "Deleting Files...");
        // The previous request is kept, so the operation still describes the install being
        // cancelled. It is null when there was no earlier operation.
        instance.InstallOperation = new InstallOperation(step.Token, instance.InstallOperation?.Request);

        step.Token.IsActive = true;
        try
        {
            // The delete runs on the thread pool. Its failure is logged and swallowed, so the
            // database removal below always happens.
            await Task.Run(() => step.RunImmediatelyAsync());
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to cleanup minecraft instance", instance.InstallPath);
        }

        // The instance is removed from the database even when deletion failed, which can leave
        // files on disk with no entry.
        instance.RemoveFromDatabase();
        step.Token.IsActive = false;
        step.Token.IsComplete = true;
    }

    #endregion

    #region Modpack install methods

    /// <inheritdoc />
    public async Task<ModpackInstallPrepareResult> InternalModpackInstallPrepareAsync(int projectId, int fileId)
    {
        try
        {
            // A null project is logged and raised as a plain Exception. The catch block below then
            // wraps it with GeneralFailure.
            Project project = _projectRepository.GetProjectById(projectId, fetchFromService: true, forceUpdate: false);
            if (project == null)
            {
                _logger.Error($"Modpack Project {projectId} could not be found");
                throw new Exception($"Unable to get Modpack Project {projectId}");
            }

            string contentPath = Path.Combine(_modSettingsService.GetAppContentPath(),
                _gameSpecificationsService.GetGameSpecifications((GameId)project.GameId).DefaultContentFolderName, "modpacks");
            // A null path throws a ReasonException with reason Canceled. The catch block rethrows
            // it unchanged, because it is the thrown exception itself.
            string installPath = _pathExService.GetAvailableFolderPath(contentPath, project.Name);
            if (installPath == null)
            {
                throw new ReasonException(OperationErrorReason.Canceled.ToString(), "Invalid instance folder name");
            }

            ProjectFile projectFile = null;
            // The file is looked up only when both ids are positive. Otherwise the instance is
            // created with no file and DownloadUrl is null.
            if (projectId > 0 && fileId > 0)
            {
                projectFile = _projectRepository.GetAddonFileById(projectId, fileId);
                if (projectFile == null || !projectFile.IsAvailable)
                {
                    _logger.Error("Cannot get AddonFile");
                    throw new ReasonException(ModpackInstallCode.UnableToRetrieveAddonFile.ToString(), $"ModpackInstallTask - Unable to get file: AddonId: {projectId}, FileID: {fileId}");
                }
                _logger.Info("Installing file - FileId: " + projectFile.Id + ", FileName: " + projectFile.FileName + ", DownloadURL: " + projectFile.DownloadUrl);
            }

            // The latest release file's Id, or 0 when there is none, is passed as the
            // constructor's last argument.
            ProjectFile latestProjectFile = _projectUpdateService.GetLatestModFile(
                    project, ProjectFileReleaseType.Release, null, false, false);

            _logger.Info(
                $"Creating modpack instance '{project.Name}' at: {installPath}. Game: {project.GameId}, Project Id: {projectId}");

            var instance = new ModpackInstance(
                Guid.NewGuid().ToString(),
                project.Name,
                project.Authors,
                gameVersion: null,
                gameVersionTypeId: null,
                profileImagePath: project.DefaultAttachment?.ThumbnailUrl,
                installPath,
                (GameId)project.GameId,
                projectId,
                projectFile,
                null,
                false,
                null,
                latestProjectFile?.Id ?? 0
                );


            // Folders are created before the instance is added to the repository. Nothing is saved
            // to disk here.
            _fileSystemService.CreateFolderIfNotExist(instance.InstallPath);
            _fileSystemService.CreateFolderIfNotExist(instance.ModsDirectory.FullName);
            _modpackInstanceRepository.AddModpack(instance);
            _logger.Info("Profile created at " + instance.InstallPath);

            // The row lookup comes after registration, and GetOperationRowAsync catches its own
            // errors, so a failed lookup neither undoes the instance nor fails the call.
            var row = await GetOperationRowAsync(projectId, fileId, instance);
            return new ModpackInstallPrepareResult
            {
                InstanceId = instance.Id,
                GameId = (int)instance.GameId,
                InstallPath = instance.InstallPath,
                Name = instance.Name,
                ProfileImagePath = instance.ProfileImagePath,
                FileId = instance.FileId,
                DownloadUrl = projectFile?.DownloadUrl,
                HasValidHash = new FileHashes(projectFile?.Hashes).HasValidHash,
                Title = row.title,
                Author = row.author,
                ThumbnailUrl = row.thumbnailUrl,
                FileName = row.fileName
            };
        }
        catch (Exception ex)
        {
            // Walks the exception chain for the first ReasonException. If the thrown exception is
            // itself one, it is rethrown untouched. Otherwise a new one wraps the original and
            // inherits the inner reason and message when there is one, or
            // ModpackInstallCode.GeneralFailure when there is not.
            var reasonEx = ex.GetFirstExceptionOfType<ReasonException>() as ReasonException;
            if (reasonEx == ex)
            {
                // The bare throw keeps the original stack trace of the ReasonException.
                throw;
            }

            throw new ReasonException(ex, reasonEx?.Reason ?? ModpackInstallCode.GeneralFailure.ToString(), reasonEx?.Message ?? ex.Message);
        }
    }

    /// <inheritdoc />
    public Task<CreateCustomInstanceResult> InternalCreateCustomInstanceAsync(string name, int gameId, string author, string gameVersion, string profileImagePath, string groupId)
    {
        try
        {
            // The trimmed name is used both for the folder and as the stored name. A null name
            // throws NullReferenceException, which is logged and rethrown by the catch block.
            string customName = name.Trim();
            string contentPath = Path.Combine(_modSettingsService.GetAppContentPath(),
                _gameSpecificationsService.GetGameSpecifications((GameId)gameId).DefaultContentFolderName, "modpacks");
            // A null folder path throws InstallTaskFailedException. The catch block logs it and
            // rethrows it unchanged.
            string installFolder = _pathExService.GetAvailableFolderPath(contentPath, customName);
            if (installFolder == null)
            {
                throw new InstallTaskFailedException(new IOException(), null, "Invalid instance folder name");
            }

            _logger.Info($"Creating modpack instance '{customName}' at: {installFolder}. Game: {(GameId)gameId}, Project Id: 0");

            // The single author gets id -1, and projectId 0 with no file marks the instance as
            // custom.
            List<ProjectAuthor> authors = [new ProjectAuthor(-1, author)];
            var instance = new ModpackInstance(
                Guid.NewGuid().ToString(),
                customName,
                authors,
                gameVersion,
                gameVersionTypeId: null,
                profileImagePath,
                installFolder,
                (GameId)gameId,
                0,
                null,
                null,
                true,
                groupId,
                null);

            _fileSystemService.CreateFolderIfNotExist(instance.InstallPath);
            _fileSystemService.CreateFolderIfNotExist(instance.ModsDirectory.FullName);
            _modpackInstanceRepository.AddModpack(instance);

            return Task.FromResult(new CreateCustomInstanceResult
            {
                InstanceId = instance.Id,
                Name = instance.Name,
                InstallPath = instance.InstallPath,
                ProfileImagePath = instance.ProfileImagePath,
            });
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            // Only a disk-full failure is wrapped, with NotEnoughSpaceOnTheDisk. Every other
            // exception is logged and rethrown unchanged.
            if (Utility.IsExceptionIsDiskFull(ex))
            {
                throw new ReasonException(ex, OperationErrorReason.NotEnoughSpaceOnTheDisk.ToString(), ex.Message);
            }
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<ModpackUpdatePrepareResult> InternalModpackUpdatePrepareAsync(string modpackId)
    {
        // The row is built from the instance's current project and file ids. With ProjectId 0 it
        // falls back to the instance's own values.
        ModpackInstance instance = GetGenericModpack(modpackId);
        var row = await GetOperationRowAsync(instance.ProjectId, instance.FileId, instance);
        return new ModpackUpdatePrepareResult
        {
            GameId = (int)instance.GameId,
            ProjectId = instance.ProjectId,
            FileId = instance.FileId,
            Name = instance.Name,
            InstallPath = instance.InstallPath,
            ProfileImagePath = instance.ProfileImagePath,
            Title = row.title,
            Author = row.author,
            ThumbnailUrl = row.thumbnailUrl,
            FileName = row.fileName,
        };
    }

    /// <inheritdoc />
    public Task<ModpackFileResult> InternalGetModpackFileAsync(int projectId, int fileId)
    {
        // The lookup runs on the thread pool. A null file throws a plain Exception, which faults
        // the returned task.
        return Task.Run(() =>
        {
            ProjectFile projectFile = _projectRepository.GetAddonFileById(projectId, fileId);
            if (projectFile == null)
            {
                throw new Exception($"ModpackInstallTask - Unable to get file: AddonId: {projectId}, FileID: {fileId}");
            }

            _logger.Info($"Installing file - FileId: {projectFile.Id}, FileName: {projectFile.FileName}, DownloadURL: {projectFile.DownloadUrl}");

            return new ModpackFileResult
            {
                Id = projectFile.Id,
                FileName = projectFile.FileName,
                DownloadUrl = projectFile.DownloadUrl,
                HasValidHash = new FileHashes(projectFile.Hashes).HasValidHash,
            };
        });
    }

    /// <inheritdoc />
    public async Task<ModpackBackupResult> InternalBackupModpackInstanceAsync(string modpackId, string operationId)
    {
        // The snapshot is taken before the copy, so it records the repository entry as it was when
        // the backup started. The restore needs both the snapshot and the backup path.
        ModpackInstance instance = GetGenericModpack(modpackId);
        string snapshot = _modpackInstanceRepository.ToSnapshot(instance);
        string backupsPath = Path.Combine(_modSettingsService.GetAppContentPath(),
            _gameSpecificationsService.GetGameSpecifications(instance.GameId).DefaultContentFolderName, "modpacks", "backups");
        // The backup goes under <content folder>/modpacks/backups, with a safe file name made from
        // the instance name and passed through NextAvailableFolderName.
        var backupDirectory = new DirectoryInfo(
            FolderUtility.NextAvailableFolderName(Path.Combine(backupsPath, FileUtility.GetSafeFilename(instance.Name))));
        FolderCopyInstallTask copy = FolderCopyInstallTask.Create(null,
            instance.InstallDirectory.PatchForLongPathSupport(),
            backupDirectory.PatchForLongPathSupport(), null, false, false, false, null, 20, null, true);

        // The copy's operation context is registered under operationId for the whole backup. The
        // outer finally removes it whatever happens.
        _operationRepository.Add(operationId, copy.OperationContext);
        try
        {
            try
            {
                await Task.Run(() => copy.RunImmediatelyAsync());
            }
            catch (Exception copyEx)
            {
                // The backup is best effort inside the service, the backend decides whether to go on.
                // A backup that could not complete is removed again so a restore cannot land on a
                // half copied tree, and a failure of that removal is reported rather than swallowed.
                try
                {
                    await Task.Run(() => DeleteFolderInstallTask.Create(null, backupDirectory, null, false).RunImmediatelyAsync());
                }
                catch (Exception cleanupEx)
                {
                    _logger.Error(cleanupEx);
                    throw new ReasonException(cleanupEx, kBackupCleanupFailed, cleanupEx.Message);
                }

                // The copy failure is converted only after the cleanup succeeded. A failed cleanup
                // replaces it with kBackupCleanupFailed.
                throw ToGenericUpdateFailure(copyEx);
            }

            // The caller keeps both values and passes them to InternalRestoreModpackInstanceAsync.
            return new ModpackBackupResult
            {
                BackupPath = backupDirectory.FullName,
                Snapshot = snapshot,
            };
        }
        finally
        {
            _operationRepository.TryRemove(operationId, out _);
        }
    }

    /// <inheritdoc />
    public async Task InternalSetModpackInstalledFileAsync(string modpackId, int fileId)
    {
        ModpackInstance instance = GetGenericModpack(modpackId);
        // The file is read with the cache bypassed. A missing file throws a plain Exception before
        // the instance is changed.
        ProjectFile projectFile = await Task.Run(() =>
            _projectRepository.GetAddonFileById(instance.ProjectId, fileId, searchInCache: false));
        if (projectFile == null)
        {
            throw new Exception($"ModpackInstallTask - Unable to get file: AddonId: {instance.ProjectId}, FileID: {fileId}");
        }

        // The file is set before the project lookup, so the early returns below still keep the new
        // file.
        instance.SetFile(projectFile);

        var project = await _projectRepository.GetProjectByIdAsync(instance.ProjectId, fetchFromService: true, forceUpdate: false);
        if (project == null)
        {
            _logger.Error($"Modpack Project {instance.ProjectId} could not be found");
            return;
        }
        // LatestFileChanged is raised only when both the project and its latest release file are
        // found.
        var latestModpackFile = _projectUpdateService.GetLatestModFile(project, ProjectFileReleaseType.Release, null, false, false);
        if (latestModpackFile == null)
        {
            return;
        }

        _installedProjectEventProcessor.LatestFileChanged(instance, latestModpackFile);
    }

    /// <inheritdoc />
    public async Task InternalRestoreModpackInstanceAsync(string modpackId, string backupPath, string snapshot)
    {
        // All checks come before any destructive step: the instance must exist, the snapshot must
        // give an instance, and the backup folder must exist.
        ModpackInstance instance = GetGenericModpack(modpackId);
        ModpackInstance previous = _modpackInstanceRepository.FromSnapshot(snapshot)
            ?? throw new InvalidDataException("The modpack snapshot is empty");
        var backupDirectory = new DirectoryInfo(backupPath);
        if (!backupDirectory.Exists)
        {
            throw new DirectoryNotFoundException("Modpack backup not found: " + backupPath);
        }

        await Task.Run(async () =>
        {
            // The install folder is deleted before the backup is copied back. If the copy fails,
            // the folder can be left partial while the backup remains on disk.
            await DeleteFolderInstallTask.Create(null, instance.InstallDirectory, null, false).RunImmediatelyAsync();
            await FolderCopyInstallTask.Create(null,
                    backupDirectory.PatchForLongPathSupport(),
                    instance.InstallDirectory.PatchForLongPathSupport(),
                    null, true, true, false, null, 20, null, true)
                .RunImmediatelyAsync();
        });

        // The repository entry is replaced with the snapshot and saved. The backup is deleted
        // last, so any earlier failure leaves it available.
        _modpackInstanceRepository.ReplaceModpack(instance.Id, previous);
        _modpackInstanceRepository.SaveToDisk();
        await InternalDeleteModpackBackupAsync(backupPath);
    }

    /// <inheritdoc />
    public Task InternalDeleteModpackBackupAsync(string backupPath)
    {
        // Used as the restore's last step and also callable directly to discard a backup.
        return Task.Run(() =>
            DeleteFolderInstallTask.Create(null,
                new DirectoryInfo(backupPath),
                null, false).RunImmediatelyAsync());
    }

    /// <inheritdoc />
    public Task ImportModpackAsync(int gameId, string sourceZipPath, bool deleteSource, IReadOnlyList<string> excludedFiles)
    {
        // An exact game match is preferred, then a strategy for GameId.Unknown. Without either,
        // NotSupportedException is thrown.
        var strategy = _importStrategies.FirstOrDefault(s => s.GameId == (GameId)gameId) ??
                       _importStrategies.FirstOrDefault(s => s.GameId == GameId.Unknown) ??
                       throw new NotSupportedException($"No modpack import for game {gameId}");
        // The import is only enqueued, and the method returns before it runs. Import errors do not
        // surface through this task.
        strategy.InstallTaskManager.Enqueue(_modpackInstallTaskFactory.CreateImportModpackTask(strategy, sourceZipPath, deleteSource, excludedFiles));
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task<Dratavo.Domain.Modpacks.Import.GetModpackZipInfoResult> GetModpackZipInfoAsync(string sourceZipPath)
    {
        // The zip info is read synchronously and returned as an already completed task.
        return Task.FromResult(_modpacksImportService.GetModpackZipInfo(sourceZipPath));
    }

    /// <inheritdoc />
    public async Task DeleteModpackAsync(string modpackId, bool deleteBackups, string operationId)
    {
        // A Minecraft instance honours deleteBackups. Anything else, including an id found in
        // neither repository, goes to the deletion service without that flag.
        if (GetInstanceForCleanup(modpackId) is MinecraftGameInstance minecraftGameInstance)
        {
            _minecraftInstanceService.Delete(minecraftGameInstance, deleteBackups, operationId);
            return;
        }
        await _modpacksDeletionService.DeleteModpackAsync(modpackId, operationId);
    }

    #endregion

    #region utility methods

    /// <summary>
    ///     Converts the failure of a generic modpack step into a reason exception, classifying a cancellation
    ///     and a full disk.
    /// </summary>
    private static ReasonException ToGenericUpdateFailure(Exception ex)
    {
        // Cancellation gives reason "Cancelled" and a full disk gives NotEnoughSpaceOnTheDisk. Any
        // other failure keeps its message with a null reason.
        if (ex is OperationCanceledException)
        {
            return new ReasonException(ex, "Cancelled", ex.Message);
        }

        bool fullDisk = ex is NotEnoughSpaceOnDiskException || Utility.IsExceptionIsDiskFull(ex);
        return new ReasonException(ex, fullDisk ? OperationErrorReason.NotEnoughSpaceOnTheDisk.ToString() : null, ex.Message);
    }

    private ModpackInstance GetGenericModpack(string modpackId)
    {
        // Unlike GetModpackInstance, only the modpack repository is searched, and a missing id
        // throws.
        return _modpackInstanceRepository.GetModpack(modpackId)
            ?? throw new InvalidOperationException($"Modpack instance with ID {modpackId} not found");
    }

    /// <summary>
    ///     Resolves the operation row (title / author / thumbnail / file name) for a modpack operation,
    ///     falling back to the instance's own values when the project cannot be read.
    /// </summary>
    private async Task<(string title, string author, string thumbnailUrl, string fileName)> GetOperationRowAsync(
        int projectId, int fileId, ModpackInstance instance)
    {
        // The instance's saved name and first author are the fast local fallback.
        string title = instance.Name;
        // The first author's name is used, or null when the instance has no authors.
        string author = instance.Authors.FirstOrDefault()?.Name;

        string thumbnailUrl = instance.ProfileImagePath;
        // Without a positive project id there is nothing to look up, so the file name stays null.
        if (projectId <= 0)
        {
            return (title, author, thumbnailUrl, null);
        }

        try
        {
            Project project = await _projectRepository.GetProjectByIdAsync(projectId, fetchFromService: true, forceUpdate: false);
            // The file is read with the cache bypassed, on the thread pool.
            ProjectFile projectFile = await Task.Run(() =>
                _projectRepository.GetAddonFileById(projectId, fileId, searchInCache: false));

            var attachment = project?.DefaultAttachment;
            // Precedence is the attachment's ThumbnailUrl, then its Url, then the instance's
            // ProfileImagePath.
            if (!string.IsNullOrEmpty(attachment?.ThumbnailUrl))
            {
                thumbnailUrl = attachment.ThumbnailUrl;
            }
            else if (!string.IsNullOrEmpty(attachment?.Url))
            {
                thumbnailUrl = attachment.Url;
            }

            return (project?.Name ?? title,
                    project?.PrimaryAuthorName ?? author,
                    thumbnailUrl,
                    projectFile?.FileName);
        }
        catch (Exception ex)
        {
            // Any lookup error is logged and the local values are returned, so callers never see
            // this failure.
            _logger.Warn(ex, string.Format("Failed to read the operation row of modpack project {0}", projectId));
            return (title, author, thumbnailUrl, null);
        }
    }

    private ProjectFile FetchMcModpackFile(int projectId, int fileId)
    {
        // A missing file is raised as a plain Exception. Availability is checked by the caller.
        ProjectFile projectFile = _projectRepository.GetAddonFileById(projectId, fileId);
        if (projectFile == null)
        {
            throw new Exception($"ModpackInstallTask - Unable to get file: AddonId: {projectId}, FileID: {fileId}");
        }

        return projectFile;
    }

    private MinecraftGameInstance CreateMcModpackInstance(Project project, ProjectFile projectFile, DirectoryInfo installDirectory, InstallSource installSource)
    {
        // The name is made unique against every Minecraft instance name via GetAvailableName. It
        // is trimmed only after the emptiness check.
        var existingNames = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>().Select(instance => instance.Name);
        string installName = Utility.GetAvailableName(existingNames, project.Name);
        if (string.IsNullOrEmpty(installName))
        {
            throw new Exception("Profile name cannot be empty");
        }

        installName = installName.Trim();
        // The install directory is created here when missing, before the instance is built on it.
        if (!installDirectory.Exists)
        {
            installDirectory.Create();
        }

        _logger.Info("Creating new instance at: " + installDirectory);

        // The install source is recorded on the new instance after creation.
        MinecraftGameInstance instance = MinecraftGameInstance.CreateForModpack(project, installName, projectFile, installDirectory, null);
        instance.InstallSource = installSource;
        return instance;
    }

    private async Task<object> RunMcUpdateStepAsync(MinecraftGameInstance instance, string operationId, int fileId, IInstallTask step, bool isLastStep = false)
    {
        try
        {
            // The installed modpack record gets this step's token. Failures are converted through
            // ToMcUpdateFailure.
            instance.InstalledModpack.InstallToken = step.Token;
            return await RunMcStepAsync(instance, operationId, step,
                McOperationRequest(instance, operationId, instance.InstalledModpack.ModID, fileId, ProjectOperationType.Update), isLastStep);
        }
        catch (Exception ex)
        {
            throw ToMcUpdateFailure(ex);
        }
        finally
        {
            // The instance's InstallToken is cleared only when it still holds this step's token,
            // so a token set meanwhile by another step is left alone.
            if (instance.InstallToken == step.Token)
            {
                instance.InstallToken = null;
            }
            step.Token.IsActive = false;
        }
    }

    private async Task<object> RunMcStepAsync(MinecraftGameInstance instance, string operationId, IInstallTask step, ProjectOperationContext request, bool isLastStep)
    {
        try
        {
            // The instance's current operation and the active token are set before the step runs,
            // and the step's context is registered under operationId.
            instance.InstallOperation = new InstallOperation(step.Token, request);
            step.Token.IsActive = true;
            _operationRepository.Add(operationId, step.OperationContext);
            // The step runs on the thread pool, and its result is passed back untyped.
            object result = await Task.Run(() => step.RunImmediatelyAsync());

            if (!isLastStep)
            {
                // For every step but the last, a cancel requested during the run is raised here,
                // so the caller's chain stops before the next step.
                step.Token.CheckCancellation();
            }

            return result;
        }
        finally
        {
            // The operation is deregistered after every step, so each step registers it again
            // under the same id.
            _operationRepository.TryRemove(operationId, out _);
        }
    }

    /// <summary>
    /// This short overload uses the instance's own name, image and author. It is the overload the
    /// import and update paths use, and it marks the request as progress-only.
    /// </summary>
    private static ProjectOperationContext McOperationRequest(MinecraftGameInstance instance, string operationId,
        int projectId, int fileId, ProjectOperationType operationType)
    {
        ProjectOperationContext request = McOperationRequest(instance, operationId, projectId, fileId, operationType,
            instance.Name, instance.ProfileImagePath, instance.Author);
        request.ProgressOnly = true;
        return request;
    }

    private static ProjectOperationContext McOperationRequest(MinecraftGameInstance instance, string operationId,
        int projectId, int fileId, ProjectOperationType operationType, string title, string thumbnailUrl, string author)
    {
        // The project type is read from IsVanilla when the request is built, giving VanillaModpack
        // or Modpack.
        return new ProjectOperationContext(operationId, ProjectCollection.CreateForModpackInstance(instance.Guid.ToString()),
            instance.GameTypeID, projectId, fileId, operationType,
            instance.IsVanilla ? ProjectType.VanillaModpack : ProjectType.Modpack,
            title, thumbnailUrl, author);
    }

    private static string McThumbnailUrl(Project project, string fallback)
    {
        // Precedence is the attachment's ThumbnailUrl, then its Url, then the supplied fallback.
        ProjectAttachment attachment = project?.DefaultAttachment;
        if (!string.IsNullOrEmpty(attachment?.ThumbnailUrl))
        {
            return attachment.ThumbnailUrl;
        }
        if (!string.IsNullOrEmpty(attachment?.Url))
        {
            return attachment.Url;
        }
        return fallback;
    }

    private static string McUpdateCachedFileName(Project project, int fileId)
    {
        // LatestFiles is searched first, then the Files dictionary. A null project or collection
        // yields null.
        ProjectFile projectFile = project?.LatestFiles?.FirstOrDefault(latest => latest.Id == fileId);
        if (projectFile == null)
        {
            project?.Files?.TryGetValue(fileId, out projectFile);
        }
        return projectFile?.FileName;
    }

    private async Task<string> McUpdateLookedUpFileNameAsync(int projectId, int fileId)
    {
        // The cached files cover the common case; this lookup is only a fallback, so a slow one
        // must never hold up preparing the update.
        Task<ProjectFile> lookup = Task.Run(() => _projectRepository.GetAddonFileById(projectId, fileId));
        // After a timeout the lookup keeps running on the thread pool, and its result is
        // discarded.
        if (await Task.WhenAny(lookup, Task.Delay(TimeSpan.FromSeconds(2.0))) != lookup)
        {
            return null;
        }

        return (await lookup)?.FileName;
    }

    private static ReasonException ToMcUpdateFailure(Exception ex)
    {
        if (ex is OperationCanceledException)
        {
            return new ReasonException(ex, "Cancelled", ex.Message);
        }

        // Cancellation gives "Cancelled", then disk-full and permission checks run in that order.
        // Any other failure keeps the enum's default value as its reason.
        OperationErrorReason reason = default;
        if (ex is NotEnoughSpaceOnDiskException || Utility.IsExceptionIsDiskFull(ex))
        {
            reason = OperationErrorReason.NotEnoughSpaceOnTheDisk;
        }
        else if (FileErrorHelper.IsPermissionRelated(ex))
        {
            reason = OperationErrorReason.FileAccessDenied;
        }

        return new ReasonException(ex, reason.ToString(), ex.Message);
    }

    /// <summary>
    ///     Gets the specified modpack instance.
    /// </summary>
    /// <param name="instanceId">The modpack instance identifier.</param>
    /// <returns>The modpack instance</returns>
    private object GetInstanceForCleanup(string instanceId)
    {
        // The modpack repository wins. The game repository is read only when the id is absent from
        // it, and no duplicate check is made.
        ModpackInstance modpackInstance = _modpackInstanceRepository.GetModpack(instanceId);
        if (modpackInstance != null)
        {
            return modpackInstance;
        }

        if (_gameInstanceRepository.Exists(instanceId))
        {
            return _gameInstanceRepository.Get(instanceId);
        }

        return null;
    }

    /// <summary>
    /// Gets the instance installed mod file pairs.
    /// </summary>
    /// <param name="modpackInstance">The modpack instance.</param>
    private IEnumerable<ModFilePair> GetInstanceInstalledModFilePairs(ModpackInstance modpackInstance)
    {
        // Entries with a null InstalledFile are logged and skipped, so the pairs can be fewer than
        // the installed projects.
        var modFilePairs = new List<ModFilePair>();
        foreach (ProjectInstance installedAddon in modpackInstance.InstalledProjects)
        {
            if (installedAddon.InstalledFile == null)
            {
                _logger.Error("InstalledAddon " + installedAddon.GetDebugInfo() + " has null InstalledFile");
                continue;
            }

            modFilePairs.Add(new ModFilePair(installedAddon.ModID, installedAddon.InstalledFile.Id));
        }

        return modFilePairs;
    }

    /// <summary>
    ///     Gets the Minecraft instance or throws when it cannot be found.
    /// </summary>
    private MinecraftGameInstance GetMcInstance(string instanceId)
    {
        // A missing id throws InvalidOperationException instead of returning null.
        MinecraftGameInstance instance = _gameInstanceRepository.Get<MinecraftGameInstance>(instanceId);
        if (instance == null)
        {
            throw new InvalidOperationException("Minecraft instance " + instanceId + " not found in repository");
        }

        return instance;
    }

    /// <summary>
    ///     Gets the modpack instance.
    /// </summary>
    /// <param name="modpackId">The modpack identifier.</param>
    /// <returns>The modpack instance</returns>
    private object GetModpackInstance(string modpackId)
    {
        ModpackInstance modpackInstance = _modpackInstanceRepository.GetModpack(modpackId);
        // Both repositories are queried. An id present in both throws InvalidOperationException,
        // and an id in neither returns null.
        _gameInstanceRepository.TryGet<IGameInstance>(modpackId, out var gameInstance);
        if (modpackInstance != null && gameInstance != null)
        {
            throw new InvalidOperationException("Detected a duplicate modpack instance with the same ID: " + modpackId);
        }

        if (modpackInstance != null) return modpackInstance;
        if (gameInstance != null) return gameInstance;
        
        return null;
    }

    private void CopyImageFolderIfExists(string sourceFolder, string destFolder)
    {
        // A missing profileImage folder is a silent no-op. Copy failures are logged and swallowed,
        // so instance creation continues without the image.
        string sourceImageFolder = Path.Combine(sourceFolder, "profileImage");
        string destImageFolder = Path.Combine(destFolder, "profileImage");
        if (!Directory.Exists(sourceImageFolder))
            return;

        try
        {
            _fileSystemService.CopyFolder(sourceImageFolder, destImageFolder);
            _logger.Info($"Copied profile image directory from {sourceImageFolder} to {destImageFolder}");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Failed to copy profile image directory from {sourceImageFolder} to {destImageFolder}");
        }
    }

    private string GetProfileImagePath(string profileImagePath, string destFolder)
    {
        if (string.IsNullOrEmpty(profileImagePath))
            return null;

        // Absolute http and https URLs are returned unchanged and are not checked.
        if (Uri.TryCreate(profileImagePath, UriKind.Absolute, out Uri uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            return profileImagePath;
        }

        // Forward slashes become the platform separator. For example, "../x.png" under "C:\i\pack"
        // resolves to "C:\i\x.png", which fails the prefix check below. The added trailing
        // separator also keeps "C:\i\pack2" from matching "C:\i\pack".
        string fullPath = Path.Combine(destFolder, profileImagePath.Replace('/', Path.DirectorySeparatorChar));
    
        string resolvedPath = Path.GetFullPath(fullPath);
        string destFolderResolved = Path.GetFullPath(destFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        if (!resolvedPath.StartsWith(destFolderResolved, StringComparison.OrdinalIgnoreCase))
        {
            _logger.Warn($"Profile image path is outside install directory: {profileImagePath}");
            return null;
        }

        // A path inside the folder that does not exist yields null, so callers store no image
        // path.
        if (!_fileSystemService.FileExists(resolvedPath))
        {
            return null;
        }

        return resolvedPath;
    }

    #endregion
}
