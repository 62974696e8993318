/*
 * Produces a local directory or file holding a project file's content, trying the smallest
 * download first. GetAsync first applies a delta diff against a cached copy of the current file
 * when ShouldPerformDeltaDiff allows it. It then walks the server's download options in priority
 * order: delta-diff entries go through DownloadFileDeltaDiffAsync, and the others go through
 * DownloadAndExtractAsync, which downloads, verifies hashes and extracts. When caching is on, a
 * full download is also repacked into the file cache by AddToCache. The first route that succeeds
 * returns its path, and if all fail the last error is rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Domain.Analytics;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.DeltaDiff;
using Dratavo.Domain.Projects.Files.Download;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Domain.Settings;
using Dratavo.Logging;

namespace Dratavo.Domain.Services.Projects.Files
{
  class ProjectFileService : IProjectFileService
  {
    private readonly ILogger _logger;
    private readonly IFileDownloadService _fileDownloadService;
    private readonly IModFileVerificationService _modFileVerificationService;
    private readonly IAnalyticsService _analyticsService;
    private readonly IGameSpecificationsService _gameSpecificationsService;
    private readonly IPlatformCapabilitiesService _platformCapabilitiesService;
    private readonly IFileCacheRepository _fileCacheRepository;
    private readonly IFileArchiveService _fileArchiveService;
    private readonly IDeltaDiffService _deltaDiffService;
    private readonly IProjectFileDownloadHeadersBuilder _projectFileDownloadHeadersBuilder;
    private readonly IDeltaDiffPackager _deltaDiffPackager;
    private readonly IDownloadDetailsService _downloadDetailsService;
    private readonly ISettingsRepository _settingsRepository;

    public ProjectFileService(ILogger logger,
                              IFileDownloadService fileDownloadService,
                              IModFileVerificationService modFileVerificationService,
                              IAnalyticsService analyticsService,
                              IGameSpecificationsService gameSpecificationsService,
                              IPlatformCapabilitiesService platformCapabilitiesService,
                              IFileCacheRepository fileCacheRepository,
                              IFileArchiveService fileArchiveService,
                              IDeltaDiffService deltaDiffService,
                              IProjectFileDownloadHeadersBuilder projectFileDownloadHeadersBuilder,
                              IDeltaDiffPackager deltaDiffPackager,
                              ISettingsRepository settingsRepository,
                              IDownloadDetailsService downloadDetailsService)
    {
      _logger = logger;
      _fileDownloadService = fileDownloadService;
      _modFileVerificationService = modFileVerificationService;
      _analyticsService = analyticsService;
      _gameSpecificationsService = gameSpecificationsService;
      _platformCapabilitiesService = platformCapabilitiesService;
      _fileCacheRepository = fileCacheRepository;
      _fileArchiveService = fileArchiveService;
      _deltaDiffService = deltaDiffService;
      _projectFileDownloadHeadersBuilder = projectFileDownloadHeadersBuilder;
      _deltaDiffPackager = deltaDiffPackager;
      _settingsRepository = settingsRepository;
      _downloadDetailsService = downloadDetailsService;
    }

    /// <summary>
    /// Only FileDeltaDiffException from the cache-based delta path falls through to the download
    /// list. Any other exception there propagates to the caller.
    /// </summary>
    public async Task<string> GetAsync(FileQueryArgs fileQueryArgs)
    {
      if (ShouldPerformDeltaDiff(fileQueryArgs))
      {
        try
        {
          var sw = System.Diagnostics.Stopwatch.StartNew();
          var rootDir = await _deltaDiffService.ApplyAsync(fileQueryArgs);
          _logger.Info($"DeltaDiff download for project {fileQueryArgs.Project.Name} (project ID: {fileQueryArgs.Project.Id}) ({fileQueryArgs.Project.GameId}/{fileQueryArgs.Project.PackageType}/{fileQueryArgs.Project.PackageSubtype}) took {sw.Elapsed} for file ID {fileQueryArgs.NewProjectFile.Id}. Current file ID is {fileQueryArgs.CurrentProjectFile.Id}");
          return rootDir;
        }
        catch (FileDeltaDiffException fddEx)
        {
          _logger.Info(fddEx, $"Encountered a delta diff exception, falling back to full download; file: {fileQueryArgs.NewProjectFile.FileName}");
          await _analyticsService.TrySendEventAsync("cf_app_delta_diff_failure", new DeltaDiffFailureEvent(fddEx));
        }
      }

      // An empty list, including the one returned when the details request failed, skips the loop
      // and ends in InvalidOperationException.
      var downloadList = await GetPrioritizedDownloadListAsync(fileQueryArgs);

      Exception lastException = null;

      foreach (var downloadDetails in downloadList)
      {
        try
        {
          if (downloadDetails.Type == DownloadInfoType.DeltaDiff)
          {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var tmpDir = await DownloadFileDeltaDiffAsync(fileQueryArgs, downloadDetails);
            _logger.Info($"DeltaDiff download for project {fileQueryArgs.Project.Name} (project ID: {fileQueryArgs.Project.Id}) ({fileQueryArgs.Project.GameId}/{fileQueryArgs.Project.PackageType}/{fileQueryArgs.Project.PackageSubtype}) took {sw.Elapsed} for file ID {fileQueryArgs.NewProjectFile.Id}. Current file ID is {fileQueryArgs.CurrentProjectFile.Id}");
            return tmpDir;
          }
          else
          {
            var extension = GetCompressionFileExtension(downloadDetails.Type);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var tmpDir = await DownloadAndExtractAsync(fileQueryArgs, downloadDetails.Url, extension, downloadDetails.Hashes);
            _logger.Info($"Full download for project {fileQueryArgs.Project.Name} (project ID: {fileQueryArgs.Project.Id}) ({fileQueryArgs.Project.GameId}/{fileQueryArgs.Project.PackageType}/{fileQueryArgs.Project.PackageSubtype}) took {sw.Elapsed} to file ID {fileQueryArgs.NewProjectFile.Id}. Current file ID is {fileQueryArgs.CurrentProjectFile?.Id}");

            // Only a successful full download is cached here; the delta-diff branch above returns
            // without adding anything to the cache.
            if (fileQueryArgs.UseFileCaching)
            {
              AddToCache(fileQueryArgs, tmpDir);

              // Create a new temporary directory to prevent corruption of downloaded mod files in "content" cache folder
              var tmpDirWithinContent = Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString());
              Directory.CreateDirectory(tmpDirWithinContent);
              IOExtensions.RetryCopyDirectory(tmpDir, tmpDirWithinContent);
              tmpDir = tmpDirWithinContent;
            }

            return tmpDir;
          }
        }
        catch (Exception e)
        {
          lastException = e;
          _logger.Warn($"Failed to download or extract {downloadDetails.Url}", e);
          // Try and clean up anything we know should go
          var cleanup = downloadDetails.Url.Split('/').Last();
          var trueCleanUp = cleanup.Contains('.') ? cleanup.Split('.').First() : cleanup;
          var cleanUpDir = Path.Combine(Utility.TempPath, trueCleanUp);
          _logger.Info($"Cleaning up any leftover temporary files, starting at {cleanUpDir}");
          DeleteTempDirectoryQuietly(cleanUpDir);
        }
      }

      // Reached only when every option failed or none was given.
      throw lastException ?? new InvalidOperationException("Did not receive any download details");
    }

    /// <summary>
    /// The null check on CurrentProjectFile must precede the cache lookup, because that lookup
    /// reads its Id.
    /// </summary>
    private bool ShouldPerformDeltaDiff(FileQueryArgs fileQueryArgs)
    {
      if (!_platformCapabilitiesService.HasCapability(PlatformCapability.DeltaDiffs))
      {
        return false;
      }

      var gameSpecs = _gameSpecificationsService.GetGameSpecifications((GameId)fileQueryArgs.Project.GameId);

      if (!gameSpecs.SupportsDeltaDiffs)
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

    /// <summary>
    /// Returns either an extraction directory or, when the project is not to be unzipped, the
    /// downloaded archive path itself.
    /// </summary>
    private async Task<string> DownloadAndExtractAsync(FileQueryArgs fileQueryArgs,
                                                       string downloadUrl,
                                                       string extension,
                                                       FileHash[] hashes)
    {
      var downloadedFilePath = await DownloadFileAsync(downloadUrl, fileQueryArgs.ParentModpackProjectId, "." + extension, fileQueryArgs.OperationContext);
      // Marks whether the downloaded file is itself the result. In every other case the finally
      // block deletes it, including when the integrity check or extraction throws.
      var keepDownloadedFile = false;

      try
      {
        await CheckFileIntegrityAsync(fileQueryArgs.Project,
                                      fileQueryArgs.NewProjectFile.Id,
                                      downloadedFilePath,
                                      new FileHashes(hashes),
                                      fileQueryArgs.OperationContext);

        var projectSpecs = _gameSpecificationsService.GetProjectSpecifications(fileQueryArgs.Project);

        if (!projectSpecs.ShouldUnzip)
        {
          keepDownloadedFile = true;
          return downloadedFilePath;
        }

        return Extract(downloadedFilePath, fileQueryArgs.OperationContext, extension);
      }
      finally
      {
        if (!keepDownloadedFile)
        {
          DeleteTempFileQuietly(downloadedFilePath);
        }
      }
    }

    /// <summary>
    /// Swallows and logs deletion errors, so cleanup never replaces the caller's result or
    /// exception. A null or missing path is a no-op.
    /// </summary>
    private void DeleteTempFileQuietly(string path)
    {
      try
      {
        if (path != null && File.Exists(path))
        {
          File.Delete(path);
        }
      }
      catch (Exception e)
      {
        _logger.Warn(e, $"Failed to delete temp file: {path}");
      }
    }

    private void DeleteTempDirectoryQuietly(string path)
    {
      try
      {
        if (path != null && Directory.Exists(path))
        {
          Directory.Delete(path, recursive: true);
        }
      }
      catch (Exception e)
      {
        _logger.Warn(e, $"Failed to delete temp directory: {path}");
      }
    }

    /// <summary>
    /// Needs the previous file's content to apply the diff. That content comes from the file cache
    /// when caching is on; otherwise the current file is downloaded as a zip, extracted and
    /// packaged through the delta-diff service.
    /// </summary>
    private async Task<string> DownloadFileDeltaDiffAsync(FileQueryArgs fileQueryArgs, DownloadDetails deltaDiffDownloadDetails)
    {
      try
      {
        var deltaDiffFileName = await DownloadFileAsync(deltaDiffDownloadDetails.Url,
          fileQueryArgs.ParentModpackProjectId,
          ".zip.delta",
          fileQueryArgs.OperationContext);

        string previousFileName;
        if (fileQueryArgs.UseFileCaching)
        {
          previousFileName = _fileCacheRepository.Get(fileQueryArgs.Project.Id, fileQueryArgs.CurrentProjectFile.Id);
        }
        else
        {
          var currentFilePath = await DownloadFileAsync(fileQueryArgs.CurrentProjectFile.DownloadUrl,
            fileQueryArgs.ParentModpackProjectId,
            ".zip",
            fileQueryArgs.OperationContext);
          string tmpDir;
          try
          {
            tmpDir = Extract(currentFilePath, fileQueryArgs.OperationContext, "zip");
          }
          finally
          {
            // The downloaded archive is removed whether or not extraction succeeds; only the
            // extracted directory is passed on.
            DeleteTempFileQuietly(currentFilePath);
          }
          (previousFileName, _) = await _deltaDiffService.PackageAsync(fileQueryArgs, tmpDir);
        }

        if (fileQueryArgs.UseFileCaching)
        {
          var contentFolder = await _deltaDiffService.ApplyAsync(fileQueryArgs, previousFileName, deltaDiffFileName);
          // When the delta-diff service returns its shared_storage root, the path is narrowed to
          // the project and file subfolder, for example shared_storage/123/456 for project 123,
          // file 456.
          return string.Equals(Path.GetFileName(contentFolder), "shared_storage", StringComparison.OrdinalIgnoreCase)
            ? Path.Combine(contentFolder, fileQueryArgs.Project.Id.ToString(), fileQueryArgs.NewProjectFile.Id.ToString())
            : contentFolder;
        }

        return await _deltaDiffService.ApplyAsync(fileQueryArgs, previousFileName, deltaDiffFileName);
      }
      catch (Exception e)
      {
        // Any failure in this method, including while fetching the current file, falls back to a
        // full download of NewProjectFile. The Unknown type maps to the zip extension.
        _logger.Warn(e, $"Failed to download or extract delta diff file, attempting to download full package isntead; File: {fileQueryArgs.NewProjectFile.FileName}, URL: {fileQueryArgs.NewProjectFile.DownloadUrl}");
        var fullDownloadDetails = DownloadDetails.MakeForType(DownloadInfoType.Unknown, fileQueryArgs.NewProjectFile.DownloadUrl, fileQueryArgs.NewProjectFile.Hashes);
        var extension = GetCompressionFileExtension(fullDownloadDetails.Type);
        // It's fine to use the original query args, we've still downloaded the package to the source directory.
        return await DownloadAndExtractAsync(fileQueryArgs, fullDownloadDetails.Url, extension, fullDownloadDetails.Hashes);
      }
    }

    /// <summary>
    /// Failures to fetch details are logged and swallowed, so GetAsync still raises its own error
    /// when nothing can be downloaded.
    /// </summary>
    private async Task<IEnumerable<DownloadDetails>> GetPrioritizedDownloadListAsync(FileQueryArgs fileQueryArgs)
    {
      DownloadDetails[] downloadDetails = null;

      try
      {
        downloadDetails = await _downloadDetailsService
          .GetAsync(fileQueryArgs.Project.Id, fileQueryArgs.NewProjectFile.Id, fileQueryArgs.CurrentProjectFile?.Id);
      }
      catch
      {
        _logger.Warn($"Failed to get download details for {fileQueryArgs.Project.Name} - {fileQueryArgs.Project.Id}");
      }

      // Return an empty list if the download details could not be retrieved.
      if (downloadDetails == null)
      {
        return Enumerable.Empty<DownloadDetails>();
      }

      // Given all these options, start with the highest bandwidth reducing options first.
      return downloadDetails
        // Order the sources by likeliness of being served to us
        .OrderBy(d => {
          // OrderBy is a stable sort, so options of the same rank keep the server's order. For
          // example, [Zip A, DeltaDiff B, Unknown C, Zip D] becomes [B, A, D, C].
          if (d.Type == DownloadInfoType.DeltaDiff)
          {
            // Delta Diff is finnicky but is often used as it's the best path for a smaller download if _everything_ fits
            return 0;
          }
          else if (d.Type == DownloadInfoType.Both)
          {
            // Next, since bandwidth and time are correlated
            return 1;
          }
          else if (d.Type == DownloadInfoType.Zip)
          {
            // Next up, "most" packages will choose a zip based format
            return 2;
          }

          // And then we finish off with whatever the server gave us
          return 3;
        });
    }

    /// <summary>
    /// An empty URL is also rejected with ArgumentNullException. The returned path is a temp file
    /// from Utility.GetNextTempfile with the given extension, and callers delete it.
    /// </summary>
    private async Task<string> DownloadFileAsync(string downloadUrl, int? parentModpack, string extension, IOperationContext operationContext)
    {
      if (string.IsNullOrEmpty(downloadUrl))
      {
        throw new ArgumentNullException(nameof(downloadUrl));
      }

      _logger.Info($"Downloading project file from {downloadUrl}");
      var zippedFilename = Utility.GetNextTempfile(extension);
      var downloadUri = new Uri(downloadUrl);
      var requestHeaders = _projectFileDownloadHeadersBuilder.Build(downloadUrl, parentModpack);

      await _fileDownloadService.DownloadAsync(downloadUri, zippedFilename, operationContext, requestHeaders);

      return zippedFilename;
    }

    /// <summary>
    /// Cancellation is checked before hashing. Every status other than Verified is sent to
    /// analytics, but only NoFileHashesAvailable is allowed to continue; any other failing status
    /// throws ModFileIntegrityCheckFailedException.
    /// </summary>
    private async Task CheckFileIntegrityAsync(Project project, int fileId, string filePath, FileHashes fileHashes, IOperationContext operationContext)
    {
      operationContext.CancellationToken.CheckCancellation();

      var verificationStatus = _modFileVerificationService.VerifyFile(filePath, fileHashes);

      if (verificationStatus != VerificationStatus.Verified)
      {
        // Do not change analytics event name, this data is used for analysis #rework.
        await _analyticsService.TrySendEventAsync("cf_app_file_missing_hash",
          new FileHashVerificationFailedAnalyticsEvent(fileId, verificationStatus.ToString()));
      }

      if (verificationStatus != VerificationStatus.Verified && verificationStatus != VerificationStatus.NoFileHashesAvailable)
      {
        _logger.Error($"File {filePath} failed the integrity check reason: {verificationStatus}. Aborting mod {project?.Name} - ({project?.Id}) installation");
        throw new ModFileIntegrityCheckFailedException("Mod file integrity check failed");
      }
    }

    /// <summary>
    /// Only the strings 7z and zip are accepted. On any failure the partial output directory is
    /// deleted and the original exception is rethrown with its stack intact.
    /// </summary>
    private string Extract(string filePath, IOperationContext operationContext, string extension)
    {
      operationContext.CancellationToken.CheckCancellation();
      var tempOutputDir = Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString());

      try
      {
        if (extension == "7z")
          _fileArchiveService.Un7ZipFile(new FileInfo(filePath), new DirectoryInfo(tempOutputDir), operationContext);
        else if (extension == "zip")
          _fileArchiveService.UnzipFile(new FileInfo(filePath), new DirectoryInfo(tempOutputDir), operationContext);
        else throw new InvalidOperationException("file extension not supported");
      }
      catch
      {
        DeleteTempDirectoryQuietly(tempOutputDir);
        throw;
      }

      return tempOutputDir;
    }

    /// <summary>
    /// Packs contentDir with the delta-diff packager into tmpOutputDir/&lt;fileId&gt;. It then
    /// wraps that single package in &lt;fileId&gt;.zip beside it, using the fastest compression,
    /// and registers that zip in the file cache.
    /// </summary>
    private void AddToCache(FileQueryArgs fileQueryArgs, string contentDir)
    {
      fileQueryArgs.OperationContext.CancellationToken.CheckCancellation();
      var tmpOutputDir = Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString());
      var tmpDir = Path.Combine(tmpOutputDir, fileQueryArgs.NewProjectFile.Id.ToString());
      var dir = new DirectoryInfo(tmpDir);
      if (!dir.Exists)
      {
        dir.Create();
      }

      try
      {
        var tempZip = _deltaDiffPackager.Pack((GameId)fileQueryArgs.Project.GameId, contentDir, tmpDir, fileQueryArgs.OperationContext);
        fileQueryArgs.OperationContext.CancellationToken.CheckCancellation();
        // ChangeExtension appends to a path with no extension, so TempPath/123/456 becomes
        // TempPath/123/456.zip, still inside tmpOutputDir.
        var finalZip = Path.ChangeExtension(tmpDir, "zip");

        _fileArchiveService.ZipEntries(
          finalZip,
          new[]
          {
            new ZipEntry(Path.GetFileName(tempZip), tempZip),
          },
          CompressionLevel.Fastest);

        _fileCacheRepository.Add(fileQueryArgs.Project.Id, fileQueryArgs.NewProjectFile.Id, finalZip);
      }
      finally
      {
        // Removes the whole working directory, finalZip included, after Add returns or after any
        // failure.
        DeleteTempDirectoryQuietly(tmpOutputDir);
      }
    }

    private string GetCompressionFileExtension(DownloadInfoType type)
    {
      // Packages offered in both formats are taken as 7z, all others as zip
      const string zipExtension = "zip";

      switch (type)
      {
        case DownloadInfoType.Both:
          return "7z";
        default:
          return zipExtension;
      }
    }
  }
}
