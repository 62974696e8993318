using Autofac;
using Dratavo.FenlaLia.Localization;
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;
using Dratavo.Common.Extensions;
using Dratavo.Compression;
using Dratavo.Domain.IO;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dratavo.Radium.Extensions;
using Dratavo.Compression.Zip;
using Dratavo.Radium.Modpacks.Export;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
    /// <summary>
    /// Install task for exporting a modpack to a file
    /// </summary>
    public class ExportModpackTask : BaseInstallTask
    {
        #region Fields
        private readonly IExportStrategy _exportStrategy;
        private readonly IModlistHtmlGenerator _modlistHtmlGenerator;
        private readonly IExtraOverrideFilesService _extraOverrideFilesService;
        private readonly IFileSystemService _fileSystemService;
        private readonly string _installPath;
        private readonly GameId _gameId;
        private readonly List<IProjectInstance> _projects;
        private readonly string _instanceId;
        private readonly ExportModpackSelectionItem _selectionRoot;
        private readonly string _path;
        private readonly int? _recommendedRam;
        private readonly string _imagePath;
        private readonly bool _excludeJarsFromOverrides;
        private readonly string _profileName;
        private readonly string _packageVersion;

        //To be determined in the task run
        private string _tempDir;
        private ManifestBuildResult _manifest;
        private int _totalFilesToZip;
        private int _zippedFilesCount;
        #endregion

        #region Constructors
        /// <summary>
        /// Use auto factory to perform the export
        /// </summary>
        /// <param name="exportStrategy"></param>
        /// <param name="modlistHtmlGenerator"></param>
        /// <param name="extraOverrideFilesService"></param>
        /// <param name="fileSystemService"></param>
        /// <param name="installPath"></param>
        /// <param name="gameId"></param>
        /// <param name="projects"></param>
        /// <param name="instanceId"></param>
        /// <param name="selectionRoot"></param>
        /// <param name="exportPath"></param>
        /// <param name="profileName"></param>
        /// <param name="imagePath"></param>
        /// <param name="recommendedRam"></param>
        /// <param name="excludeJarsFromOverrides"></param>
        /// <param name="operationId"></param>
        public ExportModpackTask(
            IExportStrategy exportStrategy,
            IModlistHtmlGenerator modlistHtmlGenerator,
            IExtraOverrideFilesService extraOverrideFilesService,
            IFileSystemService fileSystemService,
            string installPath,
            GameId gameId,
            IEnumerable<IProjectInstance> projects,
            string instanceId,
            ExportModpackSelectionItem selectionRoot,
            string exportPath,
            string profileName,
            string packageVersion,
            string imagePath,
            int? recommendedRam = null,
            bool excludeJarsFromOverrides = false,
            string operationId = null)
            : base(null, operationId)
        {
            _exportStrategy = exportStrategy;
            _modlistHtmlGenerator = modlistHtmlGenerator;
            _extraOverrideFilesService = extraOverrideFilesService;
            _fileSystemService = fileSystemService;
            _installPath = installPath;
            _gameId = gameId;
            // Copied into a list so later steps can enumerate the projects more than once; a null
            // sequence becomes an empty list, so no step has to guard against null.
            _projects = projects?.ToList() ?? new List<IProjectInstance>();
            _instanceId = instanceId;
            _selectionRoot = selectionRoot;
            _path = exportPath;
            _profileName = profileName;
            _packageVersion = packageVersion;
            _imagePath = imagePath;
            _recommendedRam = recommendedRam;
            _excludeJarsFromOverrides = excludeJarsFromOverrides;
        }

        /// <summary>
        /// Factory method. This is its method signature.
        /// </summary>
        /// <param name="installPath">Profile path</param>
        /// <param name="gameId"></param>
        /// <param name="projects"></param>
        /// <param name="instanceId"></param>
        /// <param name="selectionRoot"></param>
        /// <param name="exportPath"></param>
        /// <param name="profileName">Exact name of the instance's profile-level name. Changing it will not rename the instance proper.</param>
        /// <param name="packageVersion">The desired version number for the package.</param>
        /// <param name="imagePath">Path to the instance's configured image.</param>
        /// <param name="recommendedRam"></param>
        /// <param name="excludeJarsFromOverrides"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public delegate ExportModpackTask Factory(
            string installPath,
            GameId gameId,
            IEnumerable<IProjectInstance> projects,
            string instanceId,
            ExportModpackSelectionItem selectionRoot,
            string exportPath,
            string profileName,
            string packageVersion,
            string imagePath,
            int? recommendedRam = null,
            bool excludeJarsFromOverrides = false,
            string operationId = null);
        #endregion

        #region Methods
        /// <summary>
        /// Order matters: selections are validated before the manifest reads them, the temp dir
        /// must exist before the manifest, modlist, image and overrides are written into it, and
        /// the zip only runs once everything is staged.
        /// </summary>
        protected override async Task<object> OnRunAsync()
        {
            // Runs before any status is set, so a game-specific tracker sees the task from its
            // first progress change; with no strategy registered for the game this returns at
            // once.
            await _exportStrategy.TrackTaskProgressAsync(_gameId, _instanceId, this);

            StatusTitle = L.Minecraft_Addon_Exporting;
            //this is our first lag of size, since we need to calculate a ton of profile data first
            SetStatus(L.Minecraft_InstallTask_Step_BeginningExport, L.Minecraft_InstallTask_Step_BeginningExport);
            Logger.Info("Beginning package export of instance " + _installPath);

            ValidateSelections();
            CreateTempDir();
            //this task, in its entirity, creates the manifest from the file selection,
            //and makes a temp dir containing all the files. When it finishes, all we do is zip the contents
            await CreateManifestAsync();
            // Depends on _manifest from the previous step; a failure here is caught and logged, so
            // the export continues without modlist.html.
            await BuildAddonListAsync();

            var overrideTargets = _exportStrategy.SelectOverrideTargets(_gameId, _instanceId, _selectionRoot, _excludeJarsFromOverrides);
            CopyOverrideFiles(overrideTargets);

            WriteExportZip();

            // Checked again after zipping, because a zip error only requests cancellation through
            // Cancel() rather than throwing.
            CheckCancellation();
            return _path;
        }

        /// <summary>
        /// Runs whether the export succeeded or not, so the staging folder never outlives the task;
        /// cleanup errors are only logged so they cannot replace the task's own result.
        /// </summary>
        protected override async Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            try
            {
                // Null when the task stopped before CreateTempDir chose a folder, so there is
                // nothing to delete.
                if (!string.IsNullOrEmpty(_tempDir))
                {
                    var tempDirInfo = new DirectoryInfo(_tempDir);
                    await DeleteFolderAsync(tempDirInfo, null, true, null, ProgressReportType.None);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error in final cleanup.");
            }
        }
        #endregion

        #region Helpers

        private async Task CreateManifestAsync()
        {
            Progress = 0;
            // The image is copied first so the manifest can refer to its archive-relative path,
            // for example "profileImage/icon.png".
            var modpackVisualPath = GetModpackImagePath();
            Progress = 20;
            _manifest = await _exportStrategy.BuildManifestAsync(_gameId, _instanceId, _selectionRoot, _tempDir, _profileName, _packageVersion, modpackVisualPath, _recommendedRam);
            Progress = 100;
        }

        private void CopyOverrideFiles(List<ExportModpackSelectionItem> targets)
        {
            CheckCancellation();
            Progress = 0;
            SetStatus(L.Addon_InstallTask_Status_CopyingFiles, L.Addon_InstallTask_Status_CopyingFiles);

            // The overrides folder is always created, even with no install path or no targets, so
            // every archive contains it.
            var overridesDirectory = Directory.CreateDirectory(Path.Combine(_tempDir, "overrides"));

            // Without an install path no source paths can be made relative, so neither the extra
            // overrides nor the selected targets are copied.
            if (String.IsNullOrEmpty(_installPath)) return;

            //Generate the extra files as specified for the game
            CopyExtraOverridesOperation operation = new CopyExtraOverridesOperation(_installPath, overridesDirectory.FullName, _projects);
            _extraOverrideFilesService.CopyExtraOverrides(_gameId, operation);

            if (targets == null || targets.Count == 0)
            {
                Progress = 100;
                return;
            }
            var totalCount = targets.Count;
            var workingCount = 0;

            foreach (var item in targets)
            {
                CheckCancellation();
                //All of these paths are fully qualified, starting at the C, so we substring off the fully qualified prefix
                var localRelativePath = item.Path.Substring(_installPath.Length).TrimStart('\\', '/');
                //Replace the path of the source with the overriden directory
                var overrideTargetPath = Path.Combine(overridesDirectory.FullName, localRelativePath);
                var local = new FileInfo(overrideTargetPath);

                //This will work with directories, but for our use case it won't be
                local.Directory?.Create();

                // Selection items that are not files, such as directories or files that no longer
                // exist, are skipped, but they still count toward progress.
                if (File.Exists(item.Path))
                {
                    Logger.Info(L.Minecraft_InstallTask_Step_CopyingFileMask.FormatWith(Path.GetFileName(item.Path)));
                    File.Copy(item.Path, overrideTargetPath, overwrite: true);
                }

                workingCount++;
                // For example, 3 of 8 items gives (int)37.5 = 37. Progress only ever moves
                // forward.
                int percentProgress = (int)((double)workingCount / (double)totalCount * 100);
                if (percentProgress > Progress && percentProgress <= 100)
                {
                    Progress = percentProgress;
                }
            }

            Progress = 100;
        }

        private async Task BuildAddonListAsync()
        {
            try
            {
                string html = await _modlistHtmlGenerator.GenerateAsync(_manifest.Files);
                File.WriteAllText(Path.Combine(_tempDir, "modlist.html"), html, Encoding.UTF8);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Non fatal error writing modlist.html");
            }
        }

        private string GetModpackImagePath()
        {
            if (string.IsNullOrEmpty(_imagePath))
            {
                return null;
            }

            //if we got a web url, just forward that directly
            if (Uri.TryCreate(_imagePath, UriKind.Absolute, out Uri imageUri))
            {
                if (imageUri.Scheme == Uri.UriSchemeHttp || imageUri.Scheme == Uri.UriSchemeHttps)
                {
                    return _imagePath;
                }
            }

            try
            {
                if (!_fileSystemService.FileExists(_imagePath))
                {
                    Logger.Warn("Profile image file does not exist for export: " + _imagePath);
                    return null;
                }

                var imageTargetFolder = Path.Combine(_tempDir, "profileImage");
                _fileSystemService.CreateFolderIfNotExist(imageTargetFolder);
                // Backslashes are normalised to forward slashes first, so the file name is found
                // on either separator style, whatever the platform.
                var fileName = Path.GetFileName(_imagePath.Replace('\\', '/'));
                var imageTargetPath = Path.Combine(imageTargetFolder, fileName);
                _fileSystemService.CopyFile(_imagePath, imageTargetPath, true);

                // Always uses forward slashes, so the path stored in the manifest is the same on
                // every platform.
                return Path.Combine("profileImage", fileName).Replace('\\', '/');
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to copy profile image for export: " + _imagePath);
                return null;
            }
        }

        private void CreateTempDir()
        {
            CheckCancellation();
            SetStatus(L.Minecraft_InstallTask_Step_CreatingTempFolder, "Creating temp folder...");
            Progress = 0;
            bool isUnique = false;
            int idx = 0;
            // Probes randomly named folders under the system temp path and takes the first one
            // that does not exist yet.
            while (!isUnique)
            {
                idx++;
                _tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

                if (!Directory.Exists(_tempDir))
                {
                    isUnique = true;
                }

                // Gives up after 99 tries, leaving _tempDir pointing at an existing folder that is
                // never created here, and Progress is not set to 100.
                if (idx == 99) return;
            }

            Progress = 100;
            Directory.CreateDirectory(_tempDir);
        }

        private void ValidateSelections()
        {
            // The flattened list is enumerated several times below, once per project and then
            // again for the filter.
            var allItems = _selectionRoot.Children.SelectNestedChildren(g => g.Children, false);
            Progress = 0;
            //Loop through each project. If there's a matching item in the selection tree, mark it as disabled
            foreach (var currItem in _projects)
            {
                // Match is by exact path string, so a difference in case or separator means no
                // match.
                var existingSelectionItem = allItems.FirstOrDefault(t => t.Path == currItem.InstalledFilePath);
                if (existingSelectionItem != null && existingSelectionItem.IsValid)
                {
                    existingSelectionItem.IsDisabled = true;
                }
            }

            // Excluded names are compared against the item's Name, not its Path, and they also
            // clear the selection.
            var disabledFiles = _exportStrategy.GetExcludedFiles(_gameId, _instanceId) ?? Array.Empty<string>();
            foreach (var item in allItems.Where(t => disabledFiles.Contains(t.Name)))
            {
                item.IsDisabled = true;
                item.IsSelected = false;
            }

            Progress = 100;
        }

        private void WriteExportZip()
        {
            CheckCancellation();
            SetStatus(L.Minecraft_InstallTask_Step_WritingExportFile, L.Minecraft_InstallTask_Step_WritingExportFile);
            _zippedFilesCount = 0;
            StatusTitle = "Compressing Package";
            Progress = 0;
            // Counts every staged file, including the manifest, modlist and image, as the
            // denominator for progress.
            _totalFilesToZip = Directory.GetFiles(_tempDir, "*", SearchOption.AllDirectories).Length;

            ZipUtils.Zip(new DirectoryInfo(_tempDir),
                         new FileInfo(_path),
                         OnZipFileProcessStarted,
                         OnZipFileProcessCompleted,
                         OnZipFileSaveProgress,
                         OnZipFileError);

            Progress = 100;
        }

        private void OnZipFileProcessStarted(ZipFileProcessStartedEventArgs e)
        {
            if (IsCancellationRequested)
            {
                e.CancelOperation = true;
            }
        }

        private void OnZipFileProcessCompleted(ZipFileCompletedEventArgs e)
        {
            _zippedFilesCount++;
        }

        private void OnZipFileSaveProgress(ZipProgressEventArgs e)
        {
            try
            {
                if (IsCancellationRequested)
                {
                    e.CancelOperation = true;
                    return;
                }

                CheckCancellation();

                int newProgress;
                //calculate a more accurate progress, taking into account the percentage of zip completion
                //of the current file, we do this by getting the number of files already completed, and adding to that
                //the percentage of the current file that has been completed in decimal form
                if (_totalFilesToZip > 0)
                {
                    double percentOfCurrentFile = e.Progress / 100.0;
                    // For example, 3 files done, the current one 50% through, and 8 in total gives
                    // (3 + 0.5) / 8 * 100 = 43.
                    newProgress = (int)(((double)(_zippedFilesCount + percentOfCurrentFile) / (double)_totalFilesToZip) * 100.0);
                }
                else
                {
                    // With no files counted, the zip library's own percentage is used directly.
                    newProgress = Convert.ToInt32(e.Progress);
                }
                if (newProgress > Progress && newProgress <= 100)
                {
                    Progress = newProgress;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void OnZipFileError(ZipErrorEventArgs e)
        {
            Logger.Error(e.Exception, "Profile export failed. Error writing " + e.Name);
            // Any single file error cancels the entire export instead of skipping that file.
            Cancel();
            if (IsCancellationRequested)
            {
                e.CancelOperation = true;
            }
        }
        #endregion
    }
}
