/*
 * Packages a Minecraft instance as a zipped modpack: OnRunAsync runs a fixed sequence that first
 * disables selection nodes not meant to be copied, then picks a numbered working folder, writes
 * manifest.json, writes modlist.html, copies the remaining selected files into an overrides folder
 * and zips the working folder to the export path. The steps share state through fields: _tempDir
 * is set first and every later step writes inside it, and _manifest must exist before the mod list
 * and the loader API lookup read it. Each step resets Progress to 0 and ends near 100.
 * OnCompletedAsync deletes the working folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.FenlaLia.Localization;
using Dratavo.Common.Extensions;
using Dratavo.Compression.Zip;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Modpacks.Export;
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;

namespace Dratavo.Games.Minecraft
{
    public class MinecraftInstanceExportInstallTask : BaseInstallTask
    {
        /// <summary>
        /// Takes the constructor's per-export arguments without the logger, mod list generator and
        /// file-system service, which are supplied separately.
        /// </summary>
        public delegate MinecraftInstanceExportInstallTask Factory(MinecraftGameInstance instance, 
            ExportModpackSelectionItem selectionRoot, 
            string exportPath, 
            string profileName, 
            string packageVersion,
            int? recommendedRam, 
            bool excludeJarsFromOverrides = false); 

        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;
        private readonly IModlistHtmlGenerator _modlistHtmlGenerator;
        private readonly MinecraftGameInstance _instance;
        private readonly ExportModpackSelectionItem _selectionRoot;

        // temp
        private MinecraftModpackManifest _manifest;
        /// <summary>
        /// Numbered subfolder of the export root chosen by CreateTempDir; the manifest, mod list,
        /// image and overrides are all written here, and it is the folder that gets zipped and
        /// later deleted.
        /// </summary>
        private string _tempDir;

        private readonly string _path;
        private readonly bool _excludeJarsFromOverrides;

        // Tracking progress of zip operation
        private int _totalFilesToZip;
        /// <summary>
        /// Entries finished so far; together with _totalFilesToZip it turns the zip library's
        /// per-file percent into an overall percent.
        /// </summary>
        private int _zippedFilesCount;

        public MinecraftInstanceExportInstallTask(
            ILogger logger, 
            IModlistHtmlGenerator modlistHtmlGenerator,
            IFileSystemService fileSystemService, 
            MinecraftGameInstance instance, 
            ExportModpackSelectionItem selectionRoot,
            string exportPath,
            string profileName,
            string packageVersion,
            int? recommendedRam,
            bool excludeJarsFromOverrides = false) : base(null)
        {
            _logger = logger;
            _modlistHtmlGenerator = modlistHtmlGenerator;
            _fileSystemService = fileSystemService;
            _instance = instance;
            _selectionRoot = selectionRoot;
            _path = exportPath;
            PackageVersion = packageVersion;
            ProfileName = profileName;
            RecommendedRam = recommendedRam;
            _excludeJarsFromOverrides = excludeJarsFromOverrides;
        }

        public string ProfileName { get; set; }
        public string PackageVersion { get; set; }
        public int? RecommendedRam { get; set; }

        /// <summary>
        /// Order matters: disabling mod files must precede the override copy, the manifest needs
        /// _tempDir, the mod list reads _manifest.Files, and zipping comes last so the package
        /// holds everything written before it. The returned object is the export path.
        /// </summary>
        protected override async Task<object> OnRunAsync()
        {
            _instance.InstallToken = Token;
            StatusTitle = L.Minecraft_Addon_Exporting;
            SetStatus(L.Minecraft_InstallTask_Step_BeginningExport, L.Minecraft_InstallTask_Step_BeginningExport);
            Logger.Info("Beginning package export of instance " + _instance.InstallPath);

            ValidateSelections();

            CreateTempDir();
            await CreateManifestAsync();
            await BuildAddOnListAsync();
            BuildOverrideFile();

            CheckCancellation();
            return _path;
        }

        /// <summary>
        /// Failures while deleting the working folder are only logged, so cleanup problems never
        /// surface as an export failure.
        /// </summary>
        protected override async Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            try
            {
                var tempDirectory = new DirectoryInfo(_tempDir);
                await DeleteFolderAsync(tempDirectory, null, true);
            }
            catch(Exception err)
            {
                Logger.Error(err, "Error in final cleanup.");
            }
        }

        /// <summary>
        /// Installed mods are referenced in the manifest by project and file ID, so their files are
        /// disabled here to keep them out of the overrides copy.
        /// </summary>
        private void ValidateSelections()
        {
            foreach (var currItem in _instance.InstalledMods)
            {
                // Matches on full path anywhere in the tree; only a match whose IsValid is true is
                // disabled.
                var matchingFile = _selectionRoot.Children.SelectNestedChildren(t => t.Children).FirstOrDefault(t => t.Path == currItem.InstalledFilePath);
                if (matchingFile != null && matchingFile.IsValid)
                {
                    matchingFile.IsDisabled = true;
                }
            }
            
            // Matched by Name at any depth, so a file with one of these names inside a subfolder
            // is excluded too; each match is disabled and deselected. The exporter writes its own
            // manifest.json and modlist.html, so instance copies would clash with them.
            var disabledFiles = new[] { "minecraftinstance.json", "manifest.json", "minecraftinstance.json", "modlist.html", ".fenlalia", "usernamecache.json" };
            var excludedNestedItems = _selectionRoot.Children
                .SelectNestedChildren(t => t.Children)
                .Where(t => disabledFiles.Contains(t.Name));
            foreach(var excludedItem in excludedNestedItems)
            {
                excludedItem.IsDisabled = true;
                excludedItem.IsSelected = false;
            }
        }

        /// <summary>
        /// Probes ExportRoot/1, ExportRoot/2, and so on, taking the first candidate that does not
        /// exist; for example, if 1 and 2 already exist, 3 is used. Probing is capped at 99
        /// candidates.
        /// </summary>
        private void CreateTempDir()
        {
            CheckCancellation();
            SetStatus(L.Minecraft_InstallTask_Step_CreatingTempFolder, "Creating temp folder...");
            Progress = 0;

            bool hasTempDir = false;
            int counter = 0;
            while (!hasTempDir)
            {
                counter++;
                _tempDir = Path.Combine(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ExportRoot), counter.ToString());

                if (!Directory.Exists(_tempDir))
                {
                    hasTempDir = true;
                }

                if (counter == 99)
                {
                    return;
                }
            }

            Progress = 100;
            Logger.Info("Creating temporary directory at " + _tempDir);
            Directory.CreateDirectory(_tempDir);
        }

        /// <summary>
        /// The modloader is added before the file list is built, because
        /// AddModResourcesIfNeededAsync reads the loader list from _manifest.
        /// </summary>
        private async Task CreateManifestAsync()
        {
            CheckCancellation();
            SetStatus(L.Minecraft_InstallTask_Step_WritingManifest, L.Minecraft_InstallTask_Step_WritingManifest);
            Progress = 0;

            Logger.Info("Writing manifest file for export package");
            
            // Create manifest containing version, modloader, game version
            _manifest = new MinecraftModpackManifest
            {
                Name = ProfileName,
                Author = _instance.Author,
                ManifestType = ManifestType.minecraftModpack.ToString(),
                ManifestVersion = 1,
                Version = PackageVersion,
                Overrides = "overrides",
                Minecraft = new MinecraftModpackManifestGameSettings
                {
                    Version = _instance.GameVersion,
                    ModLoaders = new List<MinecraftModpackManifestModloader>(),
                    RecommendedRam = RecommendedRam
                }
            };
            Progress = 20;

            // The primary modloader for this instance
            var modloaderManifestInfo = BuildPrimaryModloader();
            Progress = 40;
            // Null when the instance has no base modloader; the loader list then stays empty and
            // no loader API mod is added later.
            if (modloaderManifestInfo != null)
            {
                _manifest.Minecraft.ModLoaders.Add(modloaderManifestInfo);
            }
            Progress = 60;

            // The files installed from the client
            _manifest.Files = await BuildManifestResourcesAsync();
            Progress = 70;

            // Add an image
            var pathToImage = _instance.ProfileImagePath ?? _instance.GetDefaultAttachmentUrl();
            _manifest.Image = GetModpackImage(pathToImage, _tempDir);
            Progress = 80;

            _manifest.Save(Path.Combine(_tempDir, "manifest.json"));
            Progress = 100;
        }

        /// <summary>
        /// Builds manifest entries from installed mods, then lets AddModResourcesIfNeededAsync
        /// append the loader's API mod if one is needed.
        /// </summary>
        private async Task<List<ManifestResource>> BuildManifestResourcesAsync()
        {
            CheckCancellation();
            SetStatus(L.Minecraft_InstallTask_Step_BuildingFiles, "Choosing files...");
            Logger.Info("Determining files to include in package");

            // Determine what resources to include in the manifest
            var resources = new List<ManifestResource>();

            // All addons excluding libraries
            var descriptors = _instance.InstalledMods
                .Where(addon =>
                {
                    // Keeps a mod whose installed file is available, or whose file status is
                    // DependencyDownloadFailed; a mod with no installed file fails both tests and
                    // is dropped.
                    if (!(addon.InstalledFile?.IsAvailable ?? false) &&
                        !(addon.InstalledFile?.FileStatus == ProjectFileStatus.DependencyDownloadFailed))
                    {
                        return false;
                    }
                    
                    // Exclude libraries from u load
                    if (addon.PackageType == GameSectionPackageMapPackageType.LibraryMod)
                    {
                        return false;
                    }

                    return true;
                });

            // Anything the user deselected in the UI is not included in the installed mods manifest        
            var deselectedItems = _selectionRoot.Children.SelectNestedChildren(t => t.Children)
                .Where(t => t.IsSelected == false);
            // Only nodes with IsSelected exactly false count as deselected; a null (partial)
            // selection keeps the mod.
            var selectedItems = descriptors.Where(item => deselectedItems.All(deselected => deselected.Path != item.InstalledFilePath));
            // Required follows the mod's enabled state, so disabled mods are listed as not
            // required rather than omitted.
            resources.AddRange(selectedItems.Select(addon => new ManifestResource
            {
                ProjectID = addon.ModID,
                FileID = addon.InstalledFile.Id,
                Required = DetermineRequiredFlag(addon),
                IsLocked = addon.GetIsLocked()
            }));
            resources = await AddModResourcesIfNeededAsync(resources);

            return resources;
        }

        /// <summary>
        /// Uses only the first loader in the manifest. If Fabric API or Quilt API is already
        /// listed, or the loader type has no API project, the list is returned unchanged.
        /// </summary>
        private async Task<List<ManifestResource>> AddModResourcesIfNeededAsync(List<ManifestResource> resources)
        {
            if (_manifest.Minecraft.ModLoaders.Count == 0)
            {
                return resources;
            }

            var modloaderItem = _manifest.Minecraft.ModLoaders.First();
            var modloaderType = MinecraftModloaderHelpers.GetModloaderTypeFromName(modloaderItem.ID);
            if (resources.Any(item => item.ProjectID == AddonConstants.kFabricApiModpackId ||
                                      item.ProjectID == AddonConstants.kQuiltApiModpackId))
            {
                return resources;
            }

            if (!MinecraftModloaderHelpers.TryGetModloaderApiProjectId(modloaderType, out var apiModId))
            {
                return resources;
            }

            // Cleanroom is the one loader for which non-release API files may be chosen.
            var isReleaseType = modloaderType != ModLoaderType.Cleanroom;
            ProjectFile file = await MinecraftInstallTaskHelper.GetLatestModFileAsync(_instance, apiModId, modloaderType, isReleaseType);
            // When no suitable file is found, a warning is logged and the manifest is written
            // without the API mod.
            if (file == null)
            {
                _logger.Warn($"Unable to find modloader {modloaderType} suitable file. Project: {apiModId}, Game Version {_instance?.GameVersion}, Release Type {_instance?.PreferenceReleaseType}");
                return resources;
            }
            // The added API mod is always required and never locked.
            resources.Add(new ManifestResource
                          {
                              ProjectID = apiModId,
                              FileID = file.Id,
                              Required = true,
                              IsLocked = false
                          });
            return resources;
        }

        /// <summary>
        /// Any failure is logged and swallowed, so the package is still produced, just without
        /// modlist.html.
        /// </summary>
        private async Task BuildAddOnListAsync()
        {
            try
            {
                SetStatus("Building mod list file...", "Building mod list...");
                Progress = 0;

                string modlistHtml = await _modlistHtmlGenerator.GenerateAsync(_manifest.Files);
                File.WriteAllText(Path.Combine(_tempDir, "modlist.html"), modlistHtml, System.Text.Encoding.UTF8);
                Progress = 100;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Non fatal error writing modlist.html");
            }
        }

        /// <summary>
        /// Returns null when the instance has no base modloader; otherwise the loader is marked
        /// primary.
        /// </summary>
        private MinecraftModpackManifestModloader BuildPrimaryModloader()
        {
            // Add an exact modloader with latest build of that loader
            if (_instance.BaseModLoader == null)
            {
                return null;
            }

            var primaryModloader = new MinecraftModpackManifestModloader
            {
                Primary = true,
                ID = _instance.BaseModLoader.Name
            };

            var type = MinecraftModloaderHelpers.GetModloaderTypeFromName(primaryModloader.ID);
            // Only Forge and NeoForge names are reduced with ExtractModLoaderName; other loaders
            // keep the instance's full loader name.
            if (type == ModLoaderType.Forge || type == ModLoaderType.NeoForge)
            {
                primaryModloader.ID = MinecraftModloaderHelpers.ExtractModLoaderName(primaryModloader.ID);
            }

            return primaryModloader;
        }

        private static bool DetermineRequiredFlag(AddonInstance installedMod)
        {
            return installedMod.GetIsEnabled();
        }

        /// <summary>
        /// Copying must finish before zipping, since the zip takes whatever is in the working
        /// folder at that moment.
        /// </summary>
        private void BuildOverrideFile()
        {
            CopyOverrideFiles();
            WriteExportZip();
        }

        private void CopyOverrideFiles()
        {
            CheckCancellation();
            Progress = 0;
            SetStatus(L.Addon_InstallTask_Status_CopyingFiles, L.Addon_InstallTask_Status_CopyingFiles);
            Logger.Info("Copying override files to temporary directory");
            
            // Only leaf nodes are copied, and only when selected or partially selected (null) and
            // not disabled. With _excludeJarsFromOverrides set, .jar files are skipped, with the
            // extension compared case-insensitively.
            var items = _selectionRoot.Children.SelectNestedChildren(t => t.Children)
              .Where(t => (t.IsSelected == null || t.IsSelected.Value == true) && t.Children.Count == 0 && !t.IsDisabled && (!_excludeJarsFromOverrides || !t.Name.EndsWith(".jar", StringComparison.OrdinalIgnoreCase)))
              .ToList();
            
            // Created even when nothing is selected, so the package always contains the folder
            // that the manifest's Overrides value names.
            var overrideFolder = Directory.CreateDirectory(Path.Combine(_tempDir, "overrides"));

            if (items.Count == 0)
            {
                Progress = 100;
                return;
            }

            int total = items.Count;
            int current = 0;
            
            foreach (var selection in items)
            {
                CheckCancellation();

                // Strips the instance install path from the front of the selection path so the
                // copy keeps the same folder layout under overrides; selection paths are expected
                // to start with InstallPath.
                var adjustedDir = selection.Path.Substring(_instance.InstallPath.Length);
                var destFilePath = Path.Combine(overrideFolder.FullName, adjustedDir);
                var destFile = new FileInfo(destFilePath);

                if (destFile.Directory != null)
                {
                    destFile.Directory.Create();
                }

                // A source file that no longer exists is skipped but still counted, so progress
                // still reaches the end.
                if (File.Exists(selection.Path))
                {
                    Logger.Info(L.Minecraft_InstallTask_Step_CopyingFileMask.FormatWith(Path.GetFileName(selection.Path)));
                    File.Copy(selection.Path, destFilePath);
                }

                current++;
                // For example, after 3 of 8 files, (3 / 8) * 100 = 37.5, truncated to 37; Progress
                // only ever moves upward.
                int currentProgress = (int)((double)current / total * 100);
                if (currentProgress > Progress && currentProgress <= 100)
                {
                    Progress = currentProgress;
                }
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

            string outputLocation = _path;
            // Counted after every other step has written its files, so the total covers the
            // manifest, mod list, image and overrides.
            _totalFilesToZip = Directory.GetFiles(_tempDir, "*", SearchOption.AllDirectories).Length;
            ZipUtils.Zip(new DirectoryInfo(_tempDir), new FileInfo(outputLocation), OnZipFileProcessStarted, OnZipFileProcessCompleted, OnZipFileSaveProgress, OnZipFileError);

            Progress = 100;
        }

        /// <summary>
        /// Checked before each entry, so a cancel request stops the zip at the next file.
        /// </summary>
        private void OnZipFileProcessStarted(ZipFileProcessStartedEventArgs e)
        {
            if (IsCancellationRequested)
            {
                e.CancelOperation = true;
            }
        }

        private void OnZipFileProcessCompleted(ZipFileCompletedEventArgs e)
        {
            _zippedFilesCount += 1;
        }

        /// <summary>
        /// Exceptions are logged rather than allowed to escape into the zip library's callback.
        /// </summary>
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

                if (_totalFilesToZip > 0)
                {
                    var perFileProgress = (double) e.Progress / 100;
                    // For example, with 4 of 10 entries done and the current one at 50 percent: (4
                    // + 0.5) / 10 * 100 = 45.
                    var currentProgress = (int) ((_zippedFilesCount + perFileProgress) / _totalFilesToZip * 100);
                    if (currentProgress > Progress && currentProgress <= 100)
                    {
                        Progress = currentProgress;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Any single write error cancels the whole task and tells the zip library to stop.
        /// </summary>
        private void OnZipFileError(ZipErrorEventArgs e)
        {
            Logger.Error(e.Exception, "Profile export failed. Error writing " + e.Name);
            Cancel();
            if (IsCancellationRequested)
            {
                e.CancelOperation = true;
            }
        }

        /// <summary>
        /// HTTP and HTTPS URLs go into the manifest unchanged. A local file is copied into
        /// profileImage in the working folder and returned as a relative path with forward slashes,
        /// such as profileImage/icon.png. A missing file or a failed copy gives null, and the
        /// manifest then has no image.
        /// </summary>
        private string GetModpackImage(string imagePath, string exportTempDir)
        {
            if(string.IsNullOrEmpty(imagePath))
            {
                return null;
            }

            if (Uri.TryCreate(imagePath, UriKind.Absolute, out var uri))
            {
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    return imagePath;
                }
            }

            try
            {
                if (!_fileSystemService.FileExists(imagePath))
                {
                    Logger.Warn("Profile image file does not exist for export: " + imagePath);
                    return null;
                }

                var exportFolder = Path.Combine(exportTempDir, "profileImage");
                _fileSystemService.CreateFolderIfNotExist(exportFolder);

                // Backslashes are turned into forward slashes first, so a Windows-style path still
                // yields just the file name.
                var fileName = Path.GetFileName(imagePath.Replace('\\', '/'));
                var exportPath = Path.Combine(exportFolder, fileName);
                _fileSystemService.CopyFile(imagePath, exportPath, true);
                return Path.Combine(@"profileImage", fileName).Replace('\\', '/');
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to copy profile image for export: " + imagePath);
                return null;
            }
        }
    }
}
