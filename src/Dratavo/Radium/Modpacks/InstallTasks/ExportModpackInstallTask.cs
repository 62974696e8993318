using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using Dratavo.FenlaLia.Localization;
using Dratavo.Common.Extensions;
using Dratavo.Compression.Zip;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Export;
using Dratavo.Domain.Projects.Files;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.Export;
using Dratavo.Radium.Modpacks.Models;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
    /// <summary>
    /// Finishes off installing an export export.
    /// </summary>
    public class ExportModpackInstallTask : BaseInstallTask
    {
        #region Private Fields

        private readonly ILogger                        _logger;
        private readonly IExtraOverrideFilesService     _extraOverrideFilesService;
        private readonly IModlistHtmlGenerator          _modlistHtmlGenerator;
        private readonly IFileSystemService             _fileSystemService;


        private readonly ModpackInstance                _instance;
        private readonly ExportModpackSelectionItem     _selectionRoot;


        private ModpackInstanceManifestModel            _manifest;
        private string _tempDir;
        private readonly string                         _path;

        #endregion

        public ExportModpackInstallTask(ILogger                     logger,
                                        IExtraOverrideFilesService  extraOverrideFilesService,
                                        IModlistHtmlGenerator       modlistHtmlGenerator,
                                        IFileSystemService          fileSystemService,
                                        ModpackInstance instance,
                                        ExportModpackSelectionItem  selectionRoot,
                                        string                      exportPath,
                                        string                      profileName, string packageVersion)
        {
            _logger                     = logger;
            _extraOverrideFilesService  = extraOverrideFilesService;
            _modlistHtmlGenerator       = modlistHtmlGenerator;
            _fileSystemService          = fileSystemService;

            _instance                   = instance;

            _selectionRoot              = selectionRoot;
            _path                       = exportPath;
            PackageVersion              = packageVersion;
            ProfileName                 = profileName;
        }

        #region Properties

        public string ProfileName { get; set; }
        public string PackageVersion { get; set; }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The steps must run in this order: the selections are fixed first, then the temp folder
        /// is created, the manifest is built, the list is written, and the files are copied and
        /// zipped. The return value is the export path.
        /// </summary>
        protected override async Task<object> OnRunAsync()
        {
            //Step 1: Validate
            StatusTitle = L.Minecraft_Addon_Exporting;
            SetStatus(L.Minecraft_InstallTask_Step_BeginningExport, L.Minecraft_InstallTask_Step_BeginningExport);
            _logger.Info("Beginning package export of instance " + _instance.InstallPath);

            ValidateSelections();

            CreateTempDir();

            //Step 2: Basic build out of files
            CreateManifest();
            await BuildAddOnListAsync();
            BuildOverrideFile();

            CheckCancellation();
            
            return _path;
        }

        protected override async Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            try
            {
                var dir = new DirectoryInfo(_tempDir);
                // forceKeepParent is off, so the temp folder itself is removed with its contents. This
                // runs on every completion, and errors are logged so cleanup never fails the task.
                await DeleteFolderAsync(dir, forceKeepParent: false);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error in final cleanup.");
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Fallback to unselect files when no explicity status is given
        /// </summary>
        private void ValidateSelections()
        {
            // Any tree item whose path matches an installed project's file is disabled, so
            // CopyOverrideFiles will not copy it again as a loose override when the manifest
            // already references it.
            foreach (var currItem in _instance.InstalledProjects)
            {
                var selectionItem = _selectionRoot.Children.SelectNestedChildren(t => t.Children)
                    .FirstOrDefault(t => t.Path == currItem.InstalledFilePath);
                if (selectionItem != null && selectionItem.IsValid)
                {
                    selectionItem.IsDisabled = true;
                }
            }

            var disabledFiles = ModpackConstants.DisabledFiles;
            //Check each Item under the folder to see if their name is in DisabledFiles. Do this instead of to account for any new files added in the future to DisabledFiles that would not be caught otherwise
            var nonRequiredItems = _selectionRoot.Children.SelectNestedChildren(t => t.Children)
                                                         .Where(t => disabledFiles.Contains(t.Name));
            // Items named in DisabledFiles are both disabled and deselected, which keeps them out
            // of the manifest filter above and the override copy below.
            foreach (var item in nonRequiredItems)
            {
                item.IsDisabled = true;
                item.IsSelected = false;
            }
        }


        /// <summary>
        /// Creats a temp directory that we use to put all the esport ad on files in before zipping them up
        /// </summary>
        private void CreateTempDir()
        {
            //Validate
            CheckCancellation();
            SetStatus(L.Minecraft_InstallTask_Step_CreatingTempFolder, "Creating temp folder...");
            Progress = 0;

            var pathExists = false;
            var i          = 0;
            // Picks the first numbered folder under the system temp path that does not exist yet,
            // starting at 1.
            while (!pathExists)
            {
                i++;
                _tempDir = Path.Combine(Path.GetTempPath(), i.ToString());
                if (!Directory.Exists(_tempDir))
                {
                    pathExists = true;
                }

                // After 99 tries without a free numbered folder, a uniquely named folder is used
                // instead so that no existing directory is reused.
                if (i == 99 && !pathExists)
                {
                    _tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                    break;
                }
            }

            Progress = 100;

            _logger.Info("Creating temporary directory at " + _tempDir);
            Directory.CreateDirectory(_tempDir);
        }

        /// <summary>
        /// Reads in all the files in and crafts up a manifest for the export addon
        /// </summary>
        private void CreateManifest()
        {
            //Validate
            CheckCancellation();
            SetStatus(L.Minecraft_InstallTask_Step_WritingManifest, L.Minecraft_InstallTask_Step_WritingManifest);
            Progress = 0;

            _logger.Info("Writing manifest file for export package");

            // ManifestVersion and the "overrides" folder name must match what is written to the
            // archive; CopyOverrideFiles creates a folder with that same name.
            _manifest = new ModpackInstanceManifestModel
            {
                Name            = ProfileName,
                Author          = _instance.Authors.FirstOrDefault()?.Name ?? string.Empty,
                ManifestType    = ManifestType.modpack.ToString(),
                ManifestVersion = 1,
                Version         = PackageVersion,
                Overrides       = "overrides",
                GameId          = (int)_instance.GameId
            };

            Progress = 40;

            // The manifest files have to be set before BuildAddOnListAsync, which reads
            // _manifest.Files to build the HTML list.
            _manifest.Files = BuildManifestResources();
            Progress        = 60;
            // This relies on _tempDir already existing, because the image is copied into a
            // profileImage subfolder of it.
            _manifest.Image = GetModpackImage(_instance.ProfileImagePath, _tempDir);
            Progress        = 80;
            _manifest.Save(Path.Combine(_tempDir, "manifest.json"));
            Progress        = 100;
        }

        /// <summary>
        /// Gathers all our project instances and makes ManifestResource files out of them.
        /// </summary>
        /// <returns></returns>
        private List<ManifestResource> BuildManifestResources()
        {
            //Validate
            CheckCancellation();

            SetStatus(L.Minecraft_InstallTask_Step_BuildingFiles, "Choosing files...");
            _logger.Info("Determining files to include in package");

            var files       = new List<ManifestResource>();

            // A project is only exported if its file is available or marked for manual download,
            // and directory-type packages are left out because they are carried as override files
            // instead.
            var toExport = _instance.InstalledProjects
                                    .Where(project => (project.InstalledFile?.IsAvailable == true
                                                    || project.InstalledFile?.FileStatus == ProjectFileStatus.manualDownload)
                                                      && project.PackageType != GameSectionPackageMapPackageType.directory);

            var deselectedItems = _selectionRoot.Children
                                                .SelectNestedChildren(t => t.Children)
                                                .Where(t => t.IsSelected == false);

            // deselectedItems is a deferred query, so it is re-walked for every exported project;
            // materialise it if the selection tree grows large.
            var selectedProjects = toExport
                .Where(item => deselectedItems.All(deselected => deselected.Path != item.InstalledFilePath));

            files.AddRange(selectedProjects.Select(project => new ManifestResource
            {
                ProjectID       = project.ModID,
                FileID          = project.InstalledFile.Id,
                Required        = DetermineRequiredFlag(project),
                IsLocked        = project.GetIsLocked()
            }));

            return files;
        }

        /// <summary>
        /// Determine whether the project is marked as required or not
        /// </summary>
        /// <param name="installedMod"></param>
        /// <returns></returns>
        private static bool DetermineRequiredFlag(ProjectInstance installedMod)
        {
            // The required flag follows the project's current enabled state, so projects that are
            // disabled at export time are written as optional.
            return installedMod.GetIsEnabled();
        }

        /// <summary>
        /// Generates an HTML list file that can be used to easily pull out the required mod files
        /// that where used in a modpack
        /// </summary>
        /// <returns></returns>
        private async Task BuildAddOnListAsync()
        {
            // Failures here are logged and swallowed, so an export still succeeds without
            // modlist.html.
            try
            {
                SetStatus("Building mod list file...", "Building mod list...");
                Progress = 0;
                var html = await _modlistHtmlGenerator.GenerateAsync(_manifest.Files);
                File.WriteAllText(Path.Combine(_tempDir, "modlist.html"), html, Encoding.UTF8);

                Progress = 100;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Non fatal error writing modlist.html");
            }
        }

        /// <summary>
        /// Goes through the selected files and those get copied in seperately into override files. 
        /// </summary>
        private void BuildOverrideFile()
        {
            // The zip is written last so that it captures the manifest, the mod list, the image
            // and all override files.
            CopyOverrideFiles();
            WriteExportZip();
        }

        /// <summary>
        /// Copies a mods overrides
        /// </summary>
        private void CopyOverrideFiles()
        {
            CheckCancellation();
            Progress = 0;
            SetStatus(L.Addon_InstallTask_Status_CopyingFiles, L.Addon_InstallTask_Status_CopyingFiles);
            _logger.Info("Copying override files to temporary directory");

            // IsSelected != false also keeps items whose selection is null (indeterminate). Only
            // leaves are taken, since folders are recreated from file paths, and disabled items
            // are skipped so installed project files and DisabledFiles entries never land in
            // overrides.
            var selectedItems = _selectionRoot.Children
                                              .SelectNestedChildren(t => t.Children)
                                              .Where(t => t.IsSelected != false
                                                          && t.Children.Count == 0
                                                          && !t.IsDisabled)
                                              .ToList();

            var selectedLandezoItems  = FilterNonLandezoProjects(selectedItems);

            //Create a temp directory and export the selected items into that directory
            var overrideDirectory = Directory.CreateDirectory(Path.Combine(_tempDir, "overrides"));
            var copyExtraOverridesOperation = new CopyExtraOverridesOperation(_instance.InstallDirectory.FullName, overrideDirectory.FullName, _instance.InstalledProjects);
            // Extra overrides are copied before the early return, so they are included even when
            // no loose files are selected.
            _extraOverrideFilesService.CopyExtraOverrides(_instance.GameId, copyExtraOverridesOperation);
            if (selectedLandezoItems.Count == 0)
            {
                return;
            }

            Progress = 0;
            foreach (var selectedLandezoItem in selectedLandezoItems)
            {
                CheckCancellation();
                //Transforms the instances path to a relative path
                var relativeFilePath = selectedLandezoItem.Path.Substring(_instance.InstallDirectory.FullName
                    .Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                // relativeFilePath has its leading separator trimmed, so Path.Combine does not treat
                // it as a rooted path and keeps the override folder. Keep the separator handling in
                // mind when changing this combine.
                var newFileName = Path.Combine(overrideDirectory.FullName, relativeFilePath);
                var fileInfo    = new FileInfo(newFileName);
                // Creates any missing parent folders so File.Copy can write nested relative paths.
                if (fileInfo.Directory != null)
                {
                    fileInfo.Directory.Create();
                }

                // Selected items whose files have since disappeared are skipped silently.
                if (File.Exists(selectedLandezoItem.Path))
                {
                    var progMessage = L.Minecraft_InstallTask_Step_CopyingFileMask.FormatWith(Path.GetFileName(selectedLandezoItem.Path));
                    _logger.Info(progMessage);

                    //Copy the file to temp directory
                    File.Copy(selectedLandezoItem.Path, newFileName, overwrite: true);
                }
            }

            Progress = 100;
        }

        /// <summary>
        /// Filters out selected items that belong to installed projects.
        /// </summary>
        /// <param name="selectedItems"></param>
        /// <returns></returns>
        private List<ExportModpackSelectionItem> FilterNonLandezoProjects(
            List<ExportModpackSelectionItem> selectedItems)
        {
            var modsDirectory = _instance.ModsDirectory.FullName;

            // csharpier-ignore-start
            //Gets all the folders that have been installed in games mod directory
            var installedModulePaths = _instance.InstalledProjects
                                                .Where(project => project.InstalledFile != null)
                                                .Select(project => project.InstalledFile.Modules.Select(
                                                    module => project.IsEnabled
                                                        ? Path.Combine(modsDirectory, module.Foldername)
                                                        : Path.Combine(modsDirectory, ".disabled " + module.Foldername)))
                                                .SelectMany(x => x)
                                                .Distinct()
                                                .ToArray();


            //Cycles through the selected items and drops any that lie in the installedModulePaths
            return selectedItems
                .Select(selectedItem => selectedItem)
                .Where(selectedItem =>
                {
                    var isValid = true;
                    foreach (var installedModulePath in installedModulePaths)
                    {
                        // This is a substring match, not a prefix match, so a path that merely
                        // contains a module folder path anywhere is also dropped.
                        if (selectedItem.Path.Contains(installedModulePath))
                        {
                            isValid = false;
                        }
                    }

                    return isValid;
                })
                .ToList();
                
            // csharpier-ignore-end
        }

        /// <summary>
        /// Compresses the temp directory to the file path we have.
        /// </summary>
        private void WriteExportZip()
        {
            CheckCancellation();
            SetStatus(L.Minecraft_InstallTask_Step_WritingExportFile,
                L.Minecraft_InstallTask_Step_WritingExportFile);
            Progress = 0;
            var path = _path;

            ZipUtils.Zip(new DirectoryInfo(_tempDir),
                new FileInfo(path),
                OnZipFileProcessStarted,
                saveProgressChanged: OnZipFileSaveProgress,
                onErrorOccurred: OnZipFileError);
        }

        /// <summary>
        /// Stops the zip operation if we have been cancelled.
        /// </summary>
        /// <param name="e"></param>
        private void OnZipFileProcessStarted(ZipFileProcessStartedEventArgs e)
        {
            if (IsCancellationRequested)
            {
                e.CancelOperation = true;
            }
        }

        /// <summary>
        /// On any save change contiunes to update the progress
        /// </summary>
        /// <param name="e"></param>
        private void OnZipFileSaveProgress(ZipProgressEventArgs e)
        {
            try
            {
                // Any exception is logged rather than rethrown, which includes a cancellation
                // exception from CheckCancellation; stopping relies on the CancelOperation flag
                // set just before it.
                StatusTitle = "Compressing Package";
                Progress    = Convert.ToInt32(e.Progress);

                if (IsCancellationRequested)
                {
                    e.CancelOperation = true;
                }

                CheckCancellation();
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        /// <summary>
        /// If we have an error stop the export progress and log the event.
        /// </summary>
        /// <param name="e"></param>
        private void OnZipFileError(ZipErrorEventArgs e)
        {
            _logger.Error(e.Exception, $"Profile export failed. Error writing {e.Name}");
            // Any single file error cancels the whole task, and that cancellation is then passed
            // to the zip via CancelOperation.
            Cancel();

            if (IsCancellationRequested)
            {
                e.CancelOperation = true;
            }
        }

        /// <summary>
        /// Handle the profile image, which could either be a fileSystem path or a URL.
        /// </summary>
        /// <param name="imagePath"></param>
        /// <param name="exportTempDir"></param>
        /// <returns>The image path to store in the manifest</returns>
        private string GetModpackImage(string imagePath, string exportTempDir)
        {
            if (string.IsNullOrEmpty(imagePath))
            {
                return null;
            }

            // Http and https images are kept as links in the manifest and are not downloaded into
            // the archive.
            if (IsUrl(imagePath))
            {
                return imagePath;
            }

            try
            {
                if (!_fileSystemService.FileExists(imagePath))
                {
                    _logger.Warn($"Profile image file does not exist for export: {imagePath}");
                    return null;
                }

                var newPath = Path.Combine(exportTempDir, "profileImage");
                _fileSystemService.CreateFolderIfNotExist(newPath);

                // Backslashes are turned into slashes so that GetFileName finds the file name on
                // any platform, for example C:\img\pack.png gives pack.png.
                var fileName = Path.GetFileName(imagePath.Replace('\\', '/'));
                var newFilePath = Path.Combine(newPath, fileName);
                _fileSystemService.CopyFile(imagePath, newFilePath, true);

                // The manifest stores a relative path with forward slashes, such as
                // profileImage/pack.png, whatever the host separator is.
                return Path.Combine("profileImage", fileName).Replace('\\', '/');
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to copy profile image for export: {imagePath}");
                return null;
            }
        }

        /// <summary>
        /// Checks if a path is a web URL.
        /// </summary>
        private bool IsUrl(string path)
        {
            // Only absolute http or https URIs count; a local absolute path such as a file URI
            // returns false and is treated as a file.
            return Uri.TryCreate(path, UriKind.Absolute, out var uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
        #endregion

        #region Factory
        public delegate ExportModpackInstallTask Factory(ModpackInstance      instance,
                                                         ExportModpackSelectionItem selectionRoot,
                                                         string                     exportPath,
                                                         string                     profileName,
                                                         string packageVersion);
        #endregion
    }
}
