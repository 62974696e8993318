/*
 * Imports a zipped modpack export into a new Minecraft instance. The constructor does the
 * synchronous part: it extracts the archive into a fresh temp folder, steps into a lone top-level
 * folder, reads manifest.json, then creates, registers and announces the instance. OnRunAsync
 * applies the manifest's mod loader and project id, runs a child modpack installer over the
 * extracted files, strips blacklisted files and saves the instance. On failure it deletes the
 * half-built instance and rethrows or wraps the error, and it removes the temp folder in every
 * case. OnCompletedAsync maps the outcome to an error reason and status and publishes it through
 * both the Minecraft pub-sub and the event bus, with _tempFolder, _instance and _manifest carrying
 * state between these stages.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Common.IO;
using Dratavo.Compression.Zip;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Games.Minecraft.Events;
using Dratavo.Games.Minecraft.Exceptions;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Radium.Utilities;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;

namespace Dratavo.Games.Minecraft.InstallTasks
{
    /// <summary>
    /// Install task whose heavy setup happens in the constructor, so the instance already exists
    /// and is registered before OnRunAsync is called.
    /// </summary>
    public class MinecraftInstanceImportInstallTask : BaseModpackInstallTask
    {
        private const int MinecraftGameId = 432;
        private const string ProfileImageFolderName = "profileImage";

        /// <summary>
        /// Zip archive being imported; deleted after a successful run only when _deleteSource is
        /// set.
        /// </summary>
        private readonly FileInfo _source;
        private readonly bool _deleteSource;
        private readonly bool _skipOverrides;
        private readonly IGameInstanceService _gameInstanceService;
        private readonly IMinecraftInstanceService _minecraftInstanceService;
        private readonly IPathExService _pathExService;
        private readonly IFileSystemService _fileSystemService;
        private readonly IModpackNameSanitizer _modpackNameSanitizer;
        private readonly IEventBusService _eventBusService;
        /// <summary>
        /// Starts as a newly allocated temp folder and may be replaced by its single subfolder in
        /// FindExportedFolder; cleanup deletes whichever folder it points to at that time.
        /// </summary>
        private DirectoryInfo _tempFolder;
        /// <summary>
        /// Null until DoProfileInstall assigns it, which is why the failure paths in OnRunAsync
        /// check it before deleting.
        /// </summary>
        private MinecraftGameInstance _instance;
        private MinecraftModpackManifest _manifest;

        /// <summary>
        /// Takes only the per-import arguments; the service parameters of the constructor are not
        /// part of this signature.
        /// </summary>
        public delegate MinecraftInstanceImportInstallTask Factory(string fileName, bool deleteSource, bool skipOverrides);

        public MinecraftInstanceImportInstallTask(
            IGameInstanceService gameInstanceService,
            IMinecraftInstanceService minecraftInstanceService,
            IPathExService pathExService,
            IFileSystemService fileSystemService,
            IModpackNameSanitizer modpackNameSanitizer,
            IEventBusService eventBusService,
            string fileName,
            bool deleteSource,
            bool skipOverrides)
            : base(null, null)
        {
            _source = new FileInfo(fileName);
            _deleteSource = deleteSource;
            _skipOverrides = skipOverrides;
            _tempFolder = new DirectoryInfo(global::Dratavo.Common.IO.Utility.GetNextTempFolder());
            _modpackNameSanitizer = modpackNameSanitizer;
            _gameInstanceService = gameInstanceService;
            _minecraftInstanceService = minecraftInstanceService;
            _pathExService = pathExService;
            _fileSystemService = fileSystemService;
            _eventBusService = eventBusService;
            // Extraction, manifest loading and instance creation run here, so errors from them are
            // thrown by the constructor, not by OnRunAsync.
            Initialize();
        }

        protected override async Task<object> OnRunAsync()
        {
            try
            {
                try
                {
                    // A null result means no mod loader was resolved from the manifest, which also
                    // decides IsVanilla below.
                    var modLoader = await ModLoaderRepository.Instance.ConvertFromManifestModLoaderAsync(_manifest);
                    if (modLoader != null)
                    {
                        _instance.ChangeModLoader(modLoader);
                    }

                    if (_manifest.ProjectID.HasValue)
                    {
                        _instance.ChangeModpackProjectId(_manifest.ProjectID.Value);
                    }

                    // The instance counts as vanilla exactly when no mod loader was resolved.
                    _instance.IsVanilla = modLoader == null;
                    _instance.SaveToDisk();

                    // The provider is built over the extracted folder, so it installs whatever the
                    // archive contains into the new instance.
                    var provider = ModpackInstallerProvider.GetProvider(this, _instance, _tempFolder, null, null, ModpackInstallOptions.None, true);
                    // Runs the provider as a child task; any exception it raises is handled by the
                    // catch blocks below.
                    await RunChildAsync(provider);

                    await _instance.RemoveBlacklistedFilesAsync();

                    _gameInstanceService.InitializeInstance(_instance);
                    _instance.SaveToDisk();
                    // Deactivates the install token that InstallProfileAsync activated, marking
                    // the instance as no longer being installed.
                    Token.IsActive = false;

                    if (_deleteSource)
                    {
                        // A failed delete of the source is only logged, because the instance is
                        // already saved and the import counts as successful.
                        try
                        {
                            _source.Delete();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Failed to delete source file " + _source.FullName);
                        }
                    }

                    return _instance;
                }
                catch (Exception ex) when (ex is NotEnoughSpaceOnDiskException
                                           || ex is InstallTaskFailedException
                                           || ex is MinecraftForgeNetworkException
                                           || ex is OperationCanceledException)
                {
                    // For these four types the instance is removed and the original exception
                    // rethrown unchanged, so cancellation and disk-full signals reach the caller
                    // intact.
                    if (_instance != null)
                    {
                        _minecraftInstanceService.Delete(_instance, true);
                    }
                    throw;
                }
                catch (InstanceImportException ex)
                {
                    if (_instance != null)
                    {
                        _minecraftInstanceService.Delete(_instance, true);
                    }
                    // Keeps the exception's own import code in the result so OnCompletedAsync can
                    // map it to a specific reason.
                    throw new InstallTaskFailedException(ex, new MinecraftInstanceImportCompletedEventArgs(null, ex.ModpackImportCode, ex.Message), null);
                }
                catch (MissingDependencyFilesException ex)
                {
                    if (_instance != null)
                    {
                        _minecraftInstanceService.Delete(_instance, true);
                    }
                    throw new InstallTaskFailedException(ex, new MinecraftInstanceImportCompletedEventArgs(null, ModpackImportCode.MissingDependencyFiles, ex.Message), null);
                }
                catch (Exception ex)
                {
                    if (_instance != null)
                    {
                        _minecraftInstanceService.Delete(_instance, true);
                    }

                    // A generic exception caused by a full disk is converted so GetErrorReasonCode
                    // later maps it to NotEnoughSpaceOnTheDisk instead of a general failure.
                    if (global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(ex))
                    {
                        throw new NotEnoughSpaceOnDiskException(ex.Message, OperationErrorReason.NotEnoughSpaceOnTheDisk);
                    }

                    // Every other failure is reported with the GeneralFailure code.
                    throw new InstallTaskFailedException(ex, new MinecraftInstanceImportCompletedEventArgs(null, ModpackImportCode.GeneralFailure, ex.Message), null);
                }
            }
            finally
            {
                // Runs on success and failure alike, after any catch block has already deleted the
                // instance.
                await DoCleanupAsync();
            }
        }

        protected override async Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            // The error code is null on success, and the reason is then OperationErrorReason.NoError.
            var importCode = GetErrorReasonCode(args);
            // An empty message is sent when the task ended without an exception.
            var message = args.Exception?.Message ?? string.Empty;
            var instanceGuid = _instance?.Guid.ToString();

            // For example, an InstanceImportException carrying UnsupportedImportModloader leaves
            // that code in args.Result, and DetermineErrorReason turns it into
            // MinecraftUnsupportedModLoader.
            MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(
                args.Reason,
                message,
                instanceGuid,
                _instance,
                importCode.HasValue ? DetermineErrorReason(importCode.Value) : OperationErrorReason.NoError,
                "MinecraftInstanceImportInstallTask"));

            // Any completion reason other than Successful or Cancelled is reported as Failed.
            ProjectOperationStatus status;
            if (args.Reason == OperationCompletionReason.Successful)
            {
                status = ProjectOperationStatus.Completed;
            }
            else if (args.Reason == OperationCompletionReason.Cancelled)
            {
                status = ProjectOperationStatus.Cancelled;
            }
            else
            {
                status = ProjectOperationStatus.Failed;
            }

            // Project id falls back to 0 and the name and author to null when no manifest was
            // loaded.
            await _eventBusService.Publish(new ProjectOperationChangedEvent(new ProjectOperationItem(
                OperationContext.OperationId,
                MinecraftGameId,
                _manifest?.ProjectID ?? 0,
                0,
                _manifest?.Name,
                status,
                _manifest?.Author,
                _instance?.ProfileImagePath,
                _instance?.Guid.ToString(),
                _instance.IsVanilla ? ProjectType.VanillaModpack : ProjectType.Modpack,
                null,
                false)), default(CancellationToken));
        }

        /// <summary>
        /// Order matters: the manifest path depends on the folder chosen by FindExportedFolder,
        /// which depends on the extracted contents.
        /// </summary>
        private void Initialize()
        {
            Logger.Info("Starting import of modpack at " + _source.FullName);
            UnzipFile();
            FindExportedFolder();
            InstallProfileAsync();
        }

        private void FindExportedFolder()
        {
            var files = _tempFolder.GetFiles();
            // The __MACOSX metadata folder that macOS archivers add is ignored so it does not
            // block the single-folder check.
            var directories = _tempFolder.GetDirectories().Where(dir => dir.Name != "__MACOSX").ToArray();

            // An archive holding only one folder with manifest.json inside it makes that folder
            // the root. An archive with manifest.json at its top level has files, so the root
            // stays unchanged.
            if (files.Length == 0 && directories.Length == 1)
            {
                _tempFolder = directories[0];
            }
        }

        private void UnzipFile()
        {
            try
            {
                // Extraction goes through Retry.Do with a three-second interval and a count of 3.
                Retry.Do(() =>
                {
                    ZipUtils.ExtractZip(_source, _tempFolder, null);
                }, TimeSpan.FromSeconds(3), "Import ModpackTask-> ZipUtils.ExtractZip", 3);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to unzip file");
                // Rethrown after logging so the constructor fails and the task never runs with a
                // partial extraction.
                throw;
            }
        }

        /// <summary>
        /// Converts failures into import-specific exceptions: Forge network errors pass through,
        /// mod loader errors keep their import code, disk-full errors wrapped in an
        /// AggregateException become NotEnoughSpaceOnDiskException, and everything else becomes a
        /// generic invalid-file error.
        /// </summary>
        private void InstallProfileAsync()
        {
            try
            {
                var manifestPath = Path.Combine(_tempFolder.FullName, "manifest.json");
                _manifest = Manifest.LoadFile<MinecraftModpackManifest>(manifestPath);
                // A manifest without a project id gives 0.
                DoProfileInstall(_manifest.ProjectID.GetValueOrDefault());
                _instance.InstallToken = Token;
                // Marks the token active while the install is in progress; OnRunAsync deactivates
                // it after a successful run.
                Token.IsActive = true;
            }
            catch (MinecraftForgeNetworkException)
            {
                throw;
            }
            catch (InstanceImportException ex)
            {
                throw new InvalidImportFileException(ex, ex.ModpackImportCode, "Failed to import profile. Mod Loader id is unsupported");
            }
            catch (AggregateException ex) when (ex.InnerException != null && global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(ex.InnerException))
            {
                throw new NotEnoughSpaceOnDiskException(ex.InnerException.Message, OperationErrorReason.NotEnoughSpaceOnTheDisk);
            }
            catch (Exception ex)
            {
                throw new InvalidImportFileException(ex, "Failed to install profile");
            }
        }

        private void DoProfileInstall(int projectId)
        {
            _instance = CreateMinecraftInstance();
            _instance.ChangeModpackProjectId(projectId);
            _instance.InstallToken = Token;
            _instance.InstallSource = InstallSource.Default;
            // The instance is registered in the database before the progress event is published
            // and before any installer runs.
            _instance.AddToDatabase();

            // Reads both _instance and _manifest, so it must follow their assignment.
            PublishProgressEvent(projectId);

            Logger.Info("Creating new instance at: " + _instance.InstallPath);

            if (_instance != null)
            {
                Logger.Info("Profile created at " + _instance.InstallPath);
                return;
            }

            var exception = new Exception("Could not create MinecraftGameInstance");
            var result = new MinecraftInstanceImportCompletedEventArgs(null, ModpackImportCode.CannotCreateGameInstance, null);
            throw new InstallTaskFailedException(exception, result, null);
        }

        private void PublishProgressEvent(int projectId)
        {
            // Announces the import as InProgress; no profile image path is sent at this stage.
            _eventBusService.Publish(new ProjectOperationChangedEvent(new ProjectOperationItem(
                OperationContext.OperationId,
                MinecraftGameId,
                projectId,
                0,
                _manifest.Name,
                ProjectOperationStatus.InProgress,
                _manifest.Author,
                null,
                _instance.Guid.ToString(),
                _instance.IsVanilla ? ProjectType.VanillaModpack : ProjectType.Modpack,
                null,
                false)), default(CancellationToken));
        }

        private MinecraftGameInstance CreateMinecraftInstance()
        {
            var settings = ElectronSettingsManager.Instance.GetSetting<MinecraftSettings>(s => s.MinecraftSettings, null, false);
            var folderName = _modpackNameSanitizer.Sanitize(GameId.Minecraft, _manifest.Name);
            // Picks a free folder under the configured instance root for the sanitized pack name;
            // a null result aborts the import.
            var instancePath = _pathExService.GetAvailableFolderPath(settings.InstanceRoot, folderName);

            if (instancePath == null)
            {
                throw new InstallTaskFailedException(new IOException(), null, "Invalid instance folder name");
            }

            var instanceFolder = new DirectoryInfo(instancePath);
            // The Minecraft version comes straight from the manifest.
            var instance = new MinecraftGameInstance(_manifest.Name, instanceFolder.FullName, _manifest.Minecraft.Version, 0, null, null)
            {
                InstallDate = DateTime.UtcNow
            };
            instance.SetIsUnlocked(true);

            _fileSystemService.CreateFolderIfNotExist(instance.InstallDirectory.FullName);
            _fileSystemService.CreateFolderIfNotExist(instance.ModsDirectory.FullName);

            // A missing maximum-memory setting is passed on as 0.
            instance.ChangeAllocatedMemory(ElectronSettingsManager.Instance.GetSetting<int>(s => s.MinecraftSettings.MaxMemoryAllocation ?? 0, 0, false));
            instance.ChangePreferenceReleaseType(ElectronSettingsManager.Instance.GetSetting<ProjectFileReleaseType>(s => s.MinecraftSettings.PreferredReleaseFile, default(ProjectFileReleaseType), false));

            // Copied before the image path is resolved, so a manifest image such as
            // "profileImage/icon.png" points to a file that now exists in the install folder.
            CopyImageFolderIfExists(_tempFolder.FullName, instance.InstallPath);

            var profileImagePath = GetProfileImage(_manifest.Image, instance.InstallPath);
            if (!string.IsNullOrEmpty(profileImagePath))
            {
                instance.ChangeProfileImagePath(profileImagePath);
            }

            return instance;
        }

        private async Task DoCleanupAsync()
        {
            // Nothing to do when the folder was never created or is already gone.
            if (_tempFolder == null || !Directory.Exists(_tempFolder.FullName))
            {
                return;
            }

            SetStatus(Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTempFolder, "Deleting temp folder...");
            await DeleteFolderAsync(_tempFolder, null, true, null, null, false, 100);
        }

        /// <summary>
        /// Codes without a case here, such as GeneralFailure or CannotCreateGameInstance, map to
        /// General.
        /// </summary>
        private OperationErrorReason DetermineErrorReason(ModpackImportCode minecraftImportCode)
        {
            switch (minecraftImportCode)
            {
                case ModpackImportCode.InvalidImportFile:
                    return OperationErrorReason.MinecraftImportInvalidFile;
                case ModpackImportCode.UnsupportedImportModloader:
                    return OperationErrorReason.MinecraftUnsupportedModLoader;
                case ModpackImportCode.FailedDownloadingForgeModloader:
                    return OperationErrorReason.FailedDownloadingForgeModloader;
                case ModpackImportCode.NotEnoughSpaceOnTheDisk:
                    return OperationErrorReason.NotEnoughSpaceOnTheDisk;
                case ModpackImportCode.MissingDependencyFiles:
                    return OperationErrorReason.MissingDependencyFiles;
                default:
                    return OperationErrorReason.General;
            }
        }

        /// <summary>
        /// The exception type takes priority over any code carried in the result, and null is
        /// returned when neither gives a code.
        /// </summary>
        private ModpackImportCode? GetErrorReasonCode(InstallTaskCompletedEventArgs args)
        {
            if (args.Exception is NotEnoughSpaceOnDiskException)
            {
                return ModpackImportCode.NotEnoughSpaceOnTheDisk;
            }

            if (args.Exception is MissingDependencyFilesException)
            {
                return ModpackImportCode.MissingDependencyFiles;
            }

            return (args.Result as MinecraftInstanceImportCompletedEventArgs)?.ModpackImportCode;
        }

        private string GetProfileImage(string profileImagePath, string destFolder)
        {
            if (string.IsNullOrEmpty(profileImagePath))
            {
                return null;
            }

            // Absolute http or https URLs are stored as-is, without any file check.
            if (Uri.TryCreate(profileImagePath, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return profileImagePath;
            }

            // Forward slashes are normalized so manifest paths written with "/" resolve on any
            // platform.
            var fullPath = Path.GetFullPath(Path.Combine(destFolder, profileImagePath.Replace('/', Path.DirectorySeparatorChar)));
            // The trailing separator stops a sibling folder whose name starts with the same text
            // as the install folder from passing the prefix check below.
            var destFullPath = Path.GetFullPath(destFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            // For example, "profileImage/icon.png" resolves inside the install folder and is
            // accepted, while "../other/icon.png" resolves to the parent's "other" folder and is
            // rejected.
            if (!fullPath.StartsWith(destFullPath, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Warn("Profile image path is outside install directory: " + profileImagePath);
                return null;
            }

            // A relative path is stored only when the file actually exists.
            if (!_fileSystemService.FileExists(fullPath))
            {
                return null;
            }

            return fullPath;
        }

        /// <summary>
        /// Copy failures are logged and swallowed, so a broken image folder never stops the import.
        /// </summary>
        private void CopyImageFolderIfExists(string sourceFolder, string destFolder)
        {
            var sourceImageFolder = Path.Combine(sourceFolder, ProfileImageFolderName);
            var destImageFolder = Path.Combine(destFolder, ProfileImageFolderName);

            if (!Directory.Exists(sourceImageFolder))
            {
                return;
            }

            try
            {
                _fileSystemService.CopyFolder(sourceImageFolder, destImageFolder, true);
                Logger.Info("Copied profile image directory from " + sourceImageFolder + " to " + destImageFolder);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to copy profile image directory from " + sourceImageFolder + " to " + destImageFolder);
            }
        }
    }
}
