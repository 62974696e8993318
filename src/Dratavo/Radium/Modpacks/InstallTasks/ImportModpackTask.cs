/*
 * Imports a modpack zip into a new instance. The constructor does blocking work: it extracts the
 * zip into a temp folder and steps into a lone wrapper folder if there is one. It then has the
 * import strategy create the instance. OnRunAsync has the strategy install projects, apply
 * manifest overrides and save, in that order, and may delete the source zip. On failure it deletes
 * the created instance and rethrows, and it always removes the temp folder. Both phases share
 * _tempFolder and _instanceId. The strategy reaches back through IModpackImportTask for folder
 * copy/delete and profile-image helpers.
 */
using Dratavo.FenlaLia.Localization;
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;
using Dratavo.Domain.Operation;
using Dratavo.Logging;
using Dratavo.Radium.Modpacks.Import;
using Dratavo.Compression.Zip;
using Dratavo.Radium.Utilities;
using Dratavo.Radium.InstallManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Common.IO;
using Dratavo.Domain.IO;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
    /// <summary>
    /// Install task that imports a modpack zip file into a new instance.
    /// </summary>
    internal class ImportModpackTask : BaseModpackInstallTask, IModpackImportTask
    {
        #region Dependencies
        private readonly ILogger _logger;
        /// <summary>
        /// Performs every format-specific step; each call receives this task as its first argument.
        /// </summary>
        private readonly IConcreteModpacksImportService _strategy;
        private readonly IFileSystemService _fileSystemService;
        /// <summary>
        /// Starts as a new temp folder; SetTempFolder may repoint it to a lone subfolder, and every
        /// later step and the final cleanup use whichever folder it then points to.
        /// </summary>
        private DirectoryInfo? _tempFolder;
        #endregion

        #region Properties
        private readonly FileInfo _source;
        private readonly bool _deleteSource;
        private readonly IReadOnlyList<string> _excludedFiles;
        /// <summary>
        /// Set from CreateModpackAsync during construction; null or empty means there is no
        /// instance to delete on failure.
        /// </summary>
        private string? _instanceId;

        /// <summary>
        /// Optional manifest that can be provided to the task.
        /// </summary>
        public Manifest Manifest { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Extraction and instance creation run here, so a bad zip or a failing strategy throws out
        /// of the constructor itself.
        /// </summary>
        public ImportModpackTask(
            ILogger logger,
            IConcreteModpacksImportService strategy,
            IFileSystemService fileSystemService,
            string sourceZipPath,
            bool deleteSource,
            IReadOnlyList<string> excludedFiles)
            : base(null!, null!)
        {
            _logger = logger;
            _strategy = strategy;
            _fileSystemService = fileSystemService;
            _source = new FileInfo(sourceZipPath);
            _deleteSource = deleteSource;
            // A null exclusion list becomes empty, so the strategy calls never receive null.
            _excludedFiles = excludedFiles ?? Array.Empty<string>();
            _tempFolder = new DirectoryInfo(Utility.GetNextTempFolder());
            Initialize();
        }
        
        /// <summary>
        /// Extracts the modpack zip and creates the modpack instance.
        /// </summary>
        private void Initialize()
        {
            SetStatus("Start unzipping files", null);
            UnzipFile();

            // Must run before CreateModpackAsync so the strategy sees the modpack root rather than
            // the wrapper folder.
            SetTempFolder();
            // Blocks on the async call; GetAwaiter().GetResult() rethrows the original exception
            // instead of an AggregateException.
            _instanceId = _strategy.CreateModpackAsync(this, _tempFolder!, _source).GetAwaiter().GetResult();
        }
        #endregion

        /// <summary>
        /// Takes only the per-import arguments; the logger and file system service are not among
        /// them.
        /// </summary>
        public delegate ImportModpackTask Factory(
            IConcreteModpacksImportService strategy,
            string sourceZipPath,
            bool deleteSource,
            IReadOnlyList<string> excludedFiles);

        #region Methods
        protected override async Task<object?> OnRunAsync()
        {
            try
            {
                // The three strategy steps run strictly in sequence; overrides are applied after
                // projects install, and saving comes last.
                await _strategy.InstallProjectsAsync(this, _tempFolder!, _excludedFiles, _instanceId!);
                await _strategy.ApplyManifestOverridesAsync(this, _tempFolder!, _excludedFiles, _instanceId!);
                await _strategy.SaveToDiskAsync(this, _instanceId!);

                // The source zip is removed only after a successful save; a failed delete is
                // logged and does not fail the import.
                if (_deleteSource)
                {
                    try
                    {
                        _source.Delete();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Failed to delete source file " + _source.FullName);
                    }
                }

                return null;
            }
            catch (Exception ex) when (ex is InstallTaskFailedException or OperationCanceledException or NotEnoughSpaceOnDiskException)
            {
                // Known failure types: remove the partly created instance, log, and rethrow
                // unchanged with the original stack trace.
                if (!string.IsNullOrEmpty(_instanceId))
                {
                    await _strategy.DeleteOnFailureAsync(this, _instanceId);
                }
                _logger.Error(ex, "Error while installing modpack");
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception also triggers instance removal and logging before
                // translation is attempted.
                if (!string.IsNullOrEmpty(_instanceId))
                {
                    await _strategy.DeleteOnFailureAsync(this, _instanceId);
                }
                _logger.Error(ex, "Error while installing modpack");

                // The strategy may translate the exception; if it returns null or another type,
                // the pattern fails and the original is rethrown.
                if (_strategy.ToInstallTaskFailedException(ex) is InstallTaskFailedException failedException)
                {
                    throw failedException;
                }

                throw;
            }
            finally
            {
                // Runs on success and after either rethrow, so the temp folder is removed whatever
                // the outcome.
                await DoCleanupAsync();
            }
        }

        protected override async Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            // Forwards the completion args together with the extraction folder and instance id.
            await _strategy.PublishCompletionAsync(this, _tempFolder!, _instanceId!, args);
        }

        /// <summary>
        /// Extracts the modpack zip file into the temp folder.
        /// </summary>
        private void UnzipFile()
        {
            try
            {
                // Extraction is wrapped in Retry.Do with a three-second TimeSpan; if it still
                // throws, the error is logged and rethrown, aborting construction.
                Retry.Do(() =>
                {
                    ZipUtils.ExtractZip(_source!, _tempFolder!);
                }, TimeSpan.FromSeconds(3), "Import ModpackTask-> ZipUtils.ExtractZip");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to unzip file");
                throw;
            }
        }

        /// <summary>
        /// This method will update the _tempFolder folder if the files are located within a subfolder.
        /// This handles the case where someone zips a folder instead of inside of it.
        ///
        /// __MACOSX directories are skipped because macOS Finder automatically inserts these into
        /// zip files, which would otherwise prevent this subdirectory-unwrapping from triggering.
        /// </summary>
        private void SetTempFolder()
        {
            // Example: a root holding only "Pack/" and "__MACOSX/" gives no files and one
            // directory, so _tempFolder becomes "Pack". Any root file, or two real folders, leaves
            // it unchanged; only one level is unwrapped.
            var files = _tempFolder!.GetFiles();
            var directories = _tempFolder.GetDirectories()
                .Where(dir => dir.Name != "__MACOSX")
                .ToArray();

            if (files.Length == 0 && directories.Length == 1)
            {
                _tempFolder = directories[0];
            }
        }

        private async Task DoCleanupAsync()
        {
            // The existence check skips cleanup when the folder is absent.
            if (_tempFolder is not null && Directory.Exists(_tempFolder.FullName))
            {
                SetStatus(L.Addon_InstallTask_Status_DeletingTempFolder, "Deleting temp folder...");
                // Passes true for ignoreCancellation, so deletion proceeds even after the task was
                // cancelled, and false for ignoreExceptions, so delete errors propagate.
                await DeleteFolderAsync(_tempFolder, null!, true, null, null, false, 100);
            }
        }

        /// <summary>
        /// Both interface methods forward their arguments unchanged to this task's own
        /// CopyFolderAsync and DeleteFolderAsync, giving the strategy access to them.
        /// </summary>
        Task<IEnumerable<string>> IModpackImportTask.CopyFolderAsync(
            DirectoryInfo source,
            DirectoryInfo destination,
            string statusMessageFormat,
            bool overwrite,
            bool ignoreCancellation,
            bool updateStatusMessage,
            ProgressReportType? reportsStatus,
            IEnumerable<string> excludedFiles) => CopyFolderAsync(
                source,
                destination,
                statusMessageFormat,
                overwrite,
                ignoreCancellation,
                updateStatusMessage,
                reportsStatus,
                excludedFiles);

        Task IModpackImportTask.DeleteFolderAsync(
            DirectoryInfo folder,
            string statusMessageFormat,
            bool ignoreCancellation,
            bool? updateStatusMessage,
            ProgressReportType? reportsStatus,
            bool ignoreExceptions,
            int reportFileMaximumIntervals) => DeleteFolderAsync(
                folder,
                statusMessageFormat,
                ignoreCancellation,
                updateStatusMessage,
                reportsStatus,
                ignoreExceptions,
                reportFileMaximumIntervals);

        /// <summary>
        /// Copies the profileImage folder from the extraction source into the destination, if it exists.
        /// This is version-independent: it checks for presence of the folder rather than a manifest version number.
        /// </summary>
        public void CopyImageFolderIfExists(string sourceFolder, string destFolder)
        {
            var imgInstance = Path.Combine(sourceFolder, "profileImage");
            var imgDestination = Path.Combine(destFolder, "profileImage");

            // A missing image folder is not an error; copy failures below are logged and
            // swallowed, so the import continues without the image.
            if (!Directory.Exists(imgInstance))
            {
                return;
            }

            try
            {
                // Overwrites existing files at the destination.
                _fileSystemService.CopyFolder(imgInstance, imgDestination, overwrite: true);
                _logger.Info($"Copied profile image directory from {imgInstance} to {imgDestination}");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to copy profile image directory from {imgInstance} to {imgDestination}");
            }
        }

        /// <summary>
        /// Resolves and validates the profile image path.
        /// Accepts absolute http/https URLs as-is.
        /// For relative paths, validates the file exists and is within the install directory.
        /// Returns null if the path is invalid or the file doesn't exist.
        /// </summary>
        public string? GetProfileImagePath(string? profileImagePath, string destFolder)
        {
            // Null or empty input yields null.
            if (string.IsNullOrEmpty(profileImagePath))
            {
                return null;
            }

            // Accept absolute URLs as-is (http/https)
            if (Uri.TryCreate(profileImagePath, UriKind.Absolute, out var uri))
            {
                // Other absolute URIs, such as file paths that parse as file URIs, fall through to
                // the containment check below.
                if (uri.Scheme == Uri.UriSchemeHttp
                    || uri.Scheme == Uri.UriSchemeHttps)
                {
                    return profileImagePath;
                }
            }

            // Relative path — validate it's within the install directory to prevent traversal
            var resolved = Path.GetFullPath(Path.Combine(destFolder, profileImagePath.Replace('/', Path.DirectorySeparatorChar)));
            var normalizedDest = Path.GetFullPath(destFolder);
            // The trailing separator stops a sibling such as "/inst2/a.png" from matching the
            // prefix "/inst".
            if (!normalizedDest.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                normalizedDest += Path.DirectorySeparatorChar;
            }
            // The comparison ignores case.
            if (!resolved.StartsWith(normalizedDest, StringComparison.OrdinalIgnoreCase))
            {
                _logger.Warn($"Profile image path is outside install directory: {profileImagePath}");
                return null;
            }

            if (!_fileSystemService.FileExists(resolved))
            {
                return null;
            }

            // Returns the fully resolved path, not the string that was passed in.
            return resolved;
        }

        #endregion Methods
    }
}
