/*
 * Fetches a project file's content to a temporary location. It first tries to rebuild the file
 * from the cached copy of the previous file plus a downloaded delta patch, and falls back to
 * downloading the whole file. GetAsync drives the flow. It checks the arguments, tries the delta
 * path only when the platform, the game, a current file and that file's cache entry all allow it,
 * and reports any delta failure to analytics. It then runs the full download with a hash check and
 * an optional unzip. For games that support delta diffs, the result is then packed as a zip
 * holding one tar and stored in the file cache under the new file id. That is the same form the
 * delta path later unpacks as its patch source. Every temporary folder is Utility.TempPath plus a
 * fresh UniqueNumber folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Dratavo.Common.IO;
using Dratavo.Domain;
using Dratavo.Domain.Analytics;
using Dratavo.Domain.Analytics.DeltaDiff;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.DeltaDiff;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Domain.Services.Projects.Files;
using Dratavo.Logging;

namespace Dratavo.TechService.Projects.Files
{
    /// <inheritdoc />
    internal class ProjectFileService : IProjectFileService
    {
        private readonly Dratavo.Logging.ILogger _logger;
        private readonly IProjectFileDeltaDiffRepository _projectFileDeltaDiffRepository;
        private readonly IFileDownloadService _fileDownloadService;
        private readonly IModFileVerificationService _modFileVerificationService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IGameSpecificationsService _gameSpecificationsService;
        private readonly IPlatformCapabilitiesService _platformCapabilitiesService;
        /// <summary>
        /// Keyed by project id and file id. AddToCache writes the zips into it, and the delta path
        /// reads them back as the source to patch.
        /// </summary>
        private readonly IFileCacheRepository _fileCacheRepository;
        private readonly IFileArchiveService _fileArchiveService;
        private readonly IDeltaDiffService _deltaDiffService;
        private readonly IProjectFileDownloadUrlBuilder _projectFileDownloadUrlBuilder;
        private readonly IProjectFileDownloadHeadersBuilder _projectFileDownloadHeadersBuilder;

        /// <summary>
        /// Builds a new service.
        /// </summary>
        /// <param name="logger">The logger to output to.</param>
        /// <param name="projectFileDeltaDiffRepository">The repository used for retrieving project delta diffs.</param>
        /// <param name="fileDownloadService">Service for downloading files.</param>
        /// <param name="analyticsService">Service for gathering analytics.</param>
        /// <param name="modFileVerificationService">Service for file verification.</param>
        /// <param name="gameSpecificationsService">Service for game specifications.</param>
        /// <param name="platformCapabilitiesService">Service for getting platform capability overrides.</param>
        /// <param name="fileCacheRepository">Cache of downloaded files.</param>
        /// <param name="fileArchiveService">Provides unzipping functionality.</param>
        /// <param name="deltaDiffService">Service used for applying delta diffs.</param>
        /// <param name="projectFileDownloadUrlBuilder">Service for building download URLs for project files.</param>
        /// <param name="projectFileDownloadHeadersBuilder">Service for building download headers for projects files.</param>
        public ProjectFileService(
            Dratavo.Logging.ILogger logger,
            IProjectFileDeltaDiffRepository projectFileDeltaDiffRepository,
            IFileDownloadService fileDownloadService,
            IModFileVerificationService modFileVerificationService,
            IAnalyticsService analyticsService,
            IGameSpecificationsService gameSpecificationsService,
            IPlatformCapabilitiesService platformCapabilitiesService,
            IFileCacheRepository fileCacheRepository,
            IFileArchiveService fileArchiveService,
            IDeltaDiffService deltaDiffService,
            IProjectFileDownloadUrlBuilder projectFileDownloadUrlBuilder,
            IProjectFileDownloadHeadersBuilder projectFileDownloadHeadersBuilder)
        {
            _logger = logger;
            _projectFileDeltaDiffRepository = projectFileDeltaDiffRepository;
            _fileDownloadService = fileDownloadService;
            _modFileVerificationService = modFileVerificationService;
            _analyticsService = analyticsService;
            _gameSpecificationsService = gameSpecificationsService;
            _platformCapabilitiesService = platformCapabilitiesService;
            _fileCacheRepository = fileCacheRepository;
            _fileArchiveService = fileArchiveService;
            _deltaDiffService = deltaDiffService;
            _projectFileDownloadUrlBuilder = projectFileDownloadUrlBuilder;
            _projectFileDownloadHeadersBuilder = projectFileDownloadHeadersBuilder;
        }

        /// <inheritdoc />
        public async Task<string> GetAsync(FileQueryArgs fileQueryArgs)
        {
            // Project, NewProjectFile and OperationContext are dereferenced later without checks,
            // so they are required here. CurrentProjectFile may be null, which only rules out the
            // delta path.
            if (fileQueryArgs == null)
            {
                throw new ArgumentNullException(nameof(fileQueryArgs));
            }

            if (fileQueryArgs.Project == null)
            {
                throw new ArgumentNullException(nameof(fileQueryArgs.Project));
            }

            if (fileQueryArgs.NewProjectFile == null)
            {
                throw new ArgumentNullException(nameof(fileQueryArgs.NewProjectFile));
            }

            if (fileQueryArgs.OperationContext == null)
            {
                throw new ArgumentNullException(nameof(fileQueryArgs.OperationContext));
            }

            // This stays null unless the delta path finishes. A throw at any stage leaves it null,
            // and that triggers the full download below.
            string contentPath = null;
            try
            {
                if (ShouldPerformDeltaDiff(fileQueryArgs))
                {
                    var sw = Stopwatch.StartNew();
                    contentPath = await DownloadFileDeltaDiffAsync(fileQueryArgs);
                    sw.Stop();

                    _logger.Info($"Downloaded delta diff file for project {fileQueryArgs.Project.Name} - ({fileQueryArgs.Project.Id}) in {sw.ElapsedMilliseconds}ms");
                }
            }
            catch (FileDeltaDiffException exception)
            {
                // The exception carries the ids and the reason chosen at the stage that failed.
                // They go to analytics, and the method carries on to the full download instead of
                // rethrowing.
                _logger.Error(exception, $"Delta diff attempt for project {fileQueryArgs.Project.Id}. Reason: {exception.Reason}. Falling back to full download. CurrentFile: {fileQueryArgs.CurrentProjectFile?.Id}, NewFile: {fileQueryArgs.NewProjectFile.Id}");
                await _analyticsService.TrySendEventAsync("cf_app_file_apply_diff_patch_failed", new FileApplyDiffPatchFailedAnalyticsEvent(
                    fileQueryArgs.Project.GameId,
                    exception.ProjectId,
                    exception.CurrentFileId,
                    exception.NewFileId,
                    exception.Reason.ToString()));
            }
            catch (Exception exception)
            {
                // Any other exception, including one from a cancellation check inside the delta
                // path, is reported as UnknownError with the ids taken from the arguments.
                _logger.Error(exception, $"Delta diff attempt for project {fileQueryArgs.Project.Id}. Falling back to full download. CurrentFile: {fileQueryArgs.CurrentProjectFile?.Id}, NewFile: {fileQueryArgs.NewProjectFile.Id}");
                await _analyticsService.TrySendEventAsync("cf_app_file_apply_diff_patch_failed", new FileApplyDiffPatchFailedAnalyticsEvent(
                    fileQueryArgs.Project.GameId,
                    fileQueryArgs.Project.Id,
                    fileQueryArgs.CurrentProjectFile?.Id,
                    fileQueryArgs.NewProjectFile.Id,
                    DeltaDiffErrorReason.UnknownError.ToString()));
            }

            // Errors from the full download, such as a failed hash check, are not caught here and
            // reach the caller.
            if (contentPath == null)
            {
                var sw = Stopwatch.StartNew();
                contentPath = await DownloadFullFileAsync(fileQueryArgs);
                sw.Stop();

                _logger.Info($"Downloaded full file for project {fileQueryArgs.Project.Name} - ({fileQueryArgs.Project.Id}) in {sw.ElapsedMilliseconds}ms");
            }

            try
            {
                // Caching depends on the game's delta diff support, not on the platform's. So a
                // cache entry is written even where patches cannot be applied. A caching failure
                // is only logged, and the content path is still returned.
                var gameCapabilities = _gameSpecificationsService.GetGameSpecifications((GameId)fileQueryArgs.Project.GameId);
                if (gameCapabilities.SupportsDeltaDiffs)
                {
                    var sw = Stopwatch.StartNew();
                    AddToCache(fileQueryArgs, contentPath);
                    sw.Stop();

                    _logger.Info($"Cached project file for project {fileQueryArgs.Project.Name} - ({fileQueryArgs.Project.Id}) in {sw.ElapsedMilliseconds}ms");
                }
            }
            catch (Exception caching)
            {
                _logger.Error(caching, $"Failed to cache file for project {fileQueryArgs.Project.Name} - ({fileQueryArgs.Project.Id})");
            }

            return contentPath;
        }

        /// <summary>
        /// All four conditions must hold: the platform capability, the game's support, a known
        /// current file, and a cache entry for this project and current file id, because that entry
        /// is the source the patch is applied to.
        /// </summary>
        private bool ShouldPerformDeltaDiff(FileQueryArgs fileQueryArgs)
        {
            if (!_platformCapabilitiesService.HasCapability(PlatformCapability.FileDeltaDiff))
            {
                return false;
            }

            var gameCapabilities = _gameSpecificationsService.GetGameSpecifications((GameId)fileQueryArgs.Project.GameId);
            if (!gameCapabilities.SupportsDeltaDiffs)
            {
                return false;
            }

            if (fileQueryArgs.CurrentProjectFile == null)
            {
                return false;
            }

            if (!_fileCacheRepository.Exists(fileQueryArgs.Project.Id, fileQueryArgs.CurrentProjectFile.Id))
            {
                return false;
            }

            return true;
        }

        private async Task<string> DownloadFileDeltaDiffAsync(FileQueryArgs fileQueryArgs)
        {
            // The current file is used below without a null check, which relies on
            // ShouldPerformDeltaDiff having required it.
            var (project, currentProjectFile, newProjectFile) = fileQueryArgs;

            ProjectFileDeltaDiff projectFileDeltaDiff;
            // Each stage turns its own failure into a FileDeltaDiffException with its own reason,
            // so GetAsync can report where the delta attempt stopped.
            try
            {
                projectFileDeltaDiff = await _projectFileDeltaDiffRepository.GetAsync(
                    project.Id,
                    currentProjectFile.Id,
                    newProjectFile.Id);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, $"Failed to get delta diff for project {project.Name} - ({project.Id})");
                throw new FileDeltaDiffException(project.Id, currentProjectFile?.Id, newProjectFile.Id, null, DeltaDiffErrorReason.UnableToGetDiffFileMetadata);
            }

            // A missing package is also thrown as FileDeltaDiffException, so it falls back to a
            // full download like any other failure.
            if (projectFileDeltaDiff == null)
            {
                _logger.Warn($"Delta diff not found for project {project.Name} - ({project.Id}). CurrentFile: {currentProjectFile.Id}, New File: {newProjectFile?.Id}");
                throw new FileDeltaDiffException(project.Id, currentProjectFile?.Id, newProjectFile.Id, null, DeltaDiffErrorReason.DiffFileNotFound);
            }

            string downloadedFilePath;
            try
            {
                // The diff package goes through the same URL and header builders as a full file,
                // but no hash check is made on it.
                downloadedFilePath = await DownloadFileAsync(
                    projectFileDeltaDiff.DownloadUrl,
                    fileQueryArgs.ParentModpackProjectId,
                    fileQueryArgs.OperationContext);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, $"Failed to download diff file for project {project.Name} - ({project.Id}). Diff file: {projectFileDeltaDiff.Id}");
                throw new FileDeltaDiffException(fileQueryArgs.Project.Id, currentProjectFile?.Id, newProjectFile.Id, null, DeltaDiffErrorReason.DiffFileDownloadFailed);
            }

            // The package and the cached source are unzipped into separate fresh folders. The
            // patch is the entry named after the package's FileName passed through
            // RemoveExtension. The source is the tar that AddToCache stored, so the name built
            // here from the current file id must match the entry name AddToCache gave it.
            var tempPatchFilePath = UnzipFile(downloadedFilePath, fileQueryArgs.OperationContext);
            var patchFilePath = Path.Combine(tempPatchFilePath, projectFileDeltaDiff.FileName.RemoveExtension());

            var currentFile = _fileCacheRepository.Get(project.Id, currentProjectFile.Id);
            var tempSourceFileContentPath = UnzipFile(currentFile, fileQueryArgs.OperationContext);
            var sourceTarFilePath = Path.Combine(tempSourceFileContentPath, $"{currentProjectFile.Id}".ChangeExtension("tar"));

            // The patched tar is written into a new unique folder under the temp path, under a
            // name built from the new file id.
            var patchTargetFile = Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString(), $"{fileQueryArgs.NewProjectFile.Id}".ChangeExtension("tar"));

            try
            {
                // Applying the patch to the source tar yields the new file's tar, and untarring it
                // restores the layout that AddToCache packed.
                _deltaDiffService.Apply(
                    new FileInfo(sourceTarFilePath),
                    new FileInfo(patchFilePath),
                    new FileInfo(patchTargetFile));
            }
            catch (Exception exception)
            {
                _logger.Error(exception, $"Failed to apply diff patch for project {project.Name} - ({project.Id}). Diff file: {projectFileDeltaDiff.Id}");
                throw new FileDeltaDiffException(project.Id, currentProjectFile?.Id, newProjectFile.Id, null, DeltaDiffErrorReason.ApplyPatchFailed);
            }

            // The returned path is the untarred folder, so a finished delta path always yields a
            // directory.
            string content = UntarFile(patchTargetFile, fileQueryArgs.OperationContext);
            // The saving is the new file's length minus the package's length. For example, a
            // 10,000,000 byte file and a 1,500,000 byte package give 8,500,000.
            await _analyticsService.TrySendEventAsync("cf_app_file_apply_diff_patch_succeeded", new FileApplyDiffPatchSucceededAnalyticsEvent(
                project.Id,
                currentProjectFile.Id,
                projectFileDeltaDiff.Id,
                newProjectFile.Id,
                projectFileDeltaDiff.FileLength,
                newProjectFile.FileLength,
                newProjectFile.FileLength - projectFileDeltaDiff.FileLength));
            return content;
        }

        private async Task<string> DownloadFullFileAsync(FileQueryArgs fileQueryArgs)
        {
            // The full download is hash-checked before anything is unpacked, so a file that fails
            // the check throws here and is never unzipped or cached.
            var downloadedFilePath = await DownloadFileAsync(
                fileQueryArgs.NewProjectFile.DownloadUrl,
                fileQueryArgs.ParentModpackProjectId,
                fileQueryArgs.OperationContext);

            await CheckFileIntegrityAsync(
                fileQueryArgs.Project,
                fileQueryArgs.NewProjectFile.Id,
                downloadedFilePath,
                new FileHashes(fileQueryArgs.NewProjectFile.Hashes),
                fileQueryArgs.OperationContext);

            // When the project is not to be unzipped, the downloaded zip's own path is returned
            // instead of a folder.
            var projectSpecs = _gameSpecificationsService.GetProjectSpecifications(fileQueryArgs.Project);
            if (!projectSpecs.ShouldUnzip)
            {
                return downloadedFilePath;
            }

            return UnzipFile(downloadedFilePath, fileQueryArgs.OperationContext);
        }

        /// <summary>
        /// Downloads file from URI to a temporary file from <see cref="Utility.GetNextTempfile"/>.
        /// </summary>
        /// <param name="downloadUrl">The string representation of the URI to download from.</param>
        /// <param name="parentModpack">The parent modpack project id <see cref="FileQueryArgs"/></param>
        /// <param name="operationContext">Operation Context.</param>
        /// <returns>Path of the downloaded file.</returns>
        private async Task<string> DownloadFileAsync(
            string downloadUrl,
            int? parentModpack,
            IOperationContext operationContext)
        {
            // An empty URL is rejected as well as a null one, both with ArgumentNullException. On
            // the delta path this ends as DiffFileDownloadFailed.
            if (string.IsNullOrEmpty(downloadUrl))
            {
                throw new ArgumentNullException(nameof(downloadUrl));
            }

            _logger.Info($"Downloading project file from {downloadUrl}");
            // The target always gets a .zip extension whatever the content, and the callers treat
            // the result as a zip.
            var zippedFilename = Utility.GetNextTempfile(".zip");

            // Both the URI and the headers are built from the same raw URL. The parent modpack id
            // only goes into the headers.
            Uri downloadUri = _projectFileDownloadUrlBuilder.Build(downloadUrl);
            WebHeaderCollection requestHeaders = _projectFileDownloadHeadersBuilder.Build(downloadUrl, parentModpack);

            await _fileDownloadService.DownloadAsync(
                downloadUri,
                zippedFilename,
                operationContext,
                requestHeaders);

            return zippedFilename;
        }

        /// <summary>
        /// Checks the integrity of the supplied file.
        /// </summary>
        /// <param name="project">The project that is being downloaded.</param>
        /// <param name="fileId">The ID of the file that is being downloaded.</param>
        /// <param name="filePath">The path to the downloaded file.</param>
        /// <param name="fileHashes">The file hashes to check.</param>
        /// <param name="operationContext">An operation context.</param>
        /// <exception cref="ModFileIntegrityCheckFailedException">
        /// Thrown when ths hash of the file doesn't match it's expected value.
        /// </exception>
        private async Task CheckFileIntegrityAsync(
            Project project,
            int fileId,
            string filePath,
            FileHashes fileHashes,
            IOperationContext operationContext)
        {
            // The cancellation check comes before hashing, which reads the whole file.
            operationContext.CancellationToken.CheckCancellation();

            var verificationStatus = _modFileVerificationService.VerifyFile(filePath, fileHashes);
            // Analytics get an event for every status except Verified, including MissingHashes,
            // which does not abort.
            if (verificationStatus != VerificationStatus.Verified)
            {
                await _analyticsService.TrySendEventAsync(
                    "cf_app_file_missing_hash",
                    new FileHashVerificationFailedAnalyticsEvent(
                        fileId,
                        verificationStatus.ToString()));
            }

            // Only Verified and MissingHashes let the installation go on. Any other status is
            // logged and thrown.
            if (verificationStatus != VerificationStatus.Verified &&
                verificationStatus != VerificationStatus.MissingHashes)
            {
                _logger.Error($"File {filePath} failed the integrity check reason: {verificationStatus}. " +
                              $"Aborting mod {project?.Name} - ({project?.Id}) installation");

                throw new ModFileIntegrityCheckFailedException("Mod file integrity check failed");
            }
        }

        /// <summary>
        /// Unzips the given file to a temporary location on disk using the tempfile name.
        /// </summary>
        /// <param name="filePath">Path of file to unzip.</param>
        /// <param name="operationContext">An operation context.</param>
        /// <returns>Temporary file path.</returns>
        private string UnzipFile(
            string filePath,
            IOperationContext operationContext)
        {
            operationContext.CancellationToken.CheckCancellation();

            // Each call gets a new folder from UniqueNumber, so the two unzips in the delta path
            // never write into the same folder.
            var tempFilename = Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString());
            _fileArchiveService.UnzipFile(new FileInfo(filePath), new DirectoryInfo(tempFilename), operationContext);

            return tempFilename;
        }

        /// <summary>
        /// UnTars the given file to a temporary location on disk using the tempfile name.
        /// </summary>
        /// <param name="filePath">Path of file to unzip.</param>
        /// <param name="operationContext">An operation context.</param>
        /// <returns>Temporary file path (to a directory).</returns>
        private string UntarFile(
            string filePath,
            IOperationContext operationContext)
        {
            operationContext.CancellationToken.CheckCancellation();

            var tempFilename = Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString());
            // Unlike the unzip call, the untar call gets no operation context, so only the check
            // above observes cancellation.
            _fileArchiveService.UntarFile(filePath, tempFilename);

            return tempFilename;
        }

        /// <summary>
        /// Adds a given zipped archive to the file cache.
        /// </summary>
        /// <param name="fileQueryArgs">The arguments used for querying a project file</param>
        /// <param name="contentDir">Folder to be zipped and cached.</param>
        private void AddToCache(FileQueryArgs fileQueryArgs, string contentDir)
        {
            fileQueryArgs.OperationContext.CancellationToken.CheckCancellation();

            // we create a directory with the file id.
            var tempPath = Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString(), fileQueryArgs.NewProjectFile.Id.ToString());
            // For new file id 123 this folder path ends in 123. Creating it also creates its
            // unique parent folder, where 123.tar and 123.zip are then written beside it.
            var directoryPath = new DirectoryInfo(tempPath);
            if (!directoryPath.Exists)
            {
                directoryPath.Create();
            }

            // we need to make a tar of the contents
            var tarFile = Path.ChangeExtension(tempPath, "tar");
            // The tar holds the content folder's top-level entries by name, so untarring it
            // restores the same layout under a new folder.
            _fileArchiveService.TarFile(new FileInfo(tarFile), new DirectoryInfo(contentDir), new DirectoryInfo(contentDir).GetFileSystemInfos().Select(entry => entry.Name), null);

            // we need to create a zip of the tarred content in order to have compression
            fileQueryArgs.OperationContext.CancellationToken.CheckCancellation();

            // The zip holds one entry, the tar under its file name, such as 123.tar. When 123
            // later becomes the current file, the delta path unzips this and looks for that entry
            // as its source.
            var zipPath = Path.ChangeExtension(tempPath, "zip");
            _fileArchiveService.ZipEntries(
                zipPath,
                new[] { new ZipEntry(Path.GetFileName(tarFile), tarFile) });

            // now we cache it
            _fileCacheRepository.Add(fileQueryArgs.Project.Id, fileQueryArgs.NewProjectFile.Id, zipPath);
        }
    }
}
