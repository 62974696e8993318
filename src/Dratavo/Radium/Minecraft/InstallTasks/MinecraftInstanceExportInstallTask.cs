/*
 * Exports a Minecraft instance as a zip package, built in a numbered temp folder under the
 * configured export root. Run calls the steps in a fixed order: it adjusts the selection items,
 * makes the temp folder, writes manifest.json listing the hosted addon files, writes modlist.html
 * from that list, copies the selected leaf files under overrides, and zips the whole temp folder
 * to the export path. Earlier steps set the manifest and the temp path, and later steps read them,
 * so the order matters. On completion the temp folder is deleted and a task-completed event is
 * published for the instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.InstallManagement.Zip;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.Models;
using Ionic.Zip;
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
    /// <summary>
    /// Task that exports an instance into a manifest.json zip package with override files
    /// </summary>
    public class MinecraftInstanceExportInstallTask : BaseInstallTask
    {
        #region Fields and Properties

        /// <summary>
        /// Instance that is getting exported
        /// </summary>
        private readonly MinecraftGameInstance _instance;

        /// <summary>
        /// Model containing enabled and disabled selections for the export
        /// </summary>
        private readonly MinecraftExportSelectionItem _selectionRoot;

        /// <summary>
        /// Manifest model
        /// </summary>
        private MinecraftModpackManifest _manifest;

        /// <summary>
        /// Path to the temp directory created for the export
        /// </summary>
        private string _tempDir;

        /// <summary>
        /// Output path of the zip package; Run also returns it as the task result.
        /// </summary>
        private readonly string _path;

        public string ProfileName { get; set; }

        /// <summary>
        /// Semantic version string
        /// </summary>
        public string PackageVersion { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new export task
        /// </summary>
        /// <param name="instance">Minecraft instance to be exported</param>
        /// <param name="selectionRoot">Root selection item</param>
        /// <param name="exportPath">Export output path</param>
        /// <param name="profileName">Name of the exported profile</param>
        /// <param name="packageVersion">Version of the exported package</param>
        public MinecraftInstanceExportInstallTask(MinecraftGameInstance instance, MinecraftExportSelectionItem selectionRoot, string exportPath, string profileName, string packageVersion) : base()
        {
            // Data models
            _instance = instance;
            _selectionRoot = selectionRoot;
                       
            // Output Path
            _path = exportPath;
            PackageVersion = packageVersion;
            ProfileName = profileName;
        }

        #endregion

        #region BaseInstallTask impl

        public override object Run()
        {
            // Subscribing here means OnCompleted deletes the temp folder and publishes the
            // completion event once the task completes.
            Completed += OnCompleted;
            _instance.InstallToken = Token;

            StatusTitle = L.Minecraft_Addon_Exporting;
            SetStatus(L.Minecraft_InstallTask_Step_BeginningExport, L.Minecraft_InstallTask_Step_BeginningExport);
            Logger.Info($@"Beginning package export of instance {_instance.InstallPath}");

            // ValidateSelections must run first, because CopyOverrideFiles leaves out the items it
            // disables. CreateTempDir must come before CreateManifest and BuildAddOnList, which
            // write into _tempDir. BuildAddOnList reads the Files list that CreateManifest fills.
            ValidateSelections();
            CreateTempDir();
            CreateManifest();
            BuildAddOnList();
            BuildOverrideFile();
            
            CheckCancellation();

            return _path;
        }

        #endregion

        /// <summary>
        /// Disables selection items that must not be exported as override files
        /// </summary>
        private void ValidateSelections()
        {
            // Disable the items of installed addons
            foreach (var currItem in _instance.InstalledAddons)
            {
                // Searches the whole selection tree for the item whose path equals the addon's
                // installed file path. A valid match is disabled so the copy step leaves that file
                // out; the addon reaches the package through the manifest's file list instead.
                var install = _selectionRoot.Children.SelectNestedChildren(t => t.Children).FirstOrDefault(t => t.Path == currItem.InstalledFilePath);
                if (install != null)
                {
                    if (install.IsValid) install.IsDisabled = true;
                }
            }

            // These are matched against item names at any depth, not full paths, so a file with
            // one of these names in any subfolder is also excluded from overrides.
            var disabledFiles = new[] {
                "minecraftinstance.json",
                "manifest.json",
                "minecraftinstance.json",
                "modlist.html",
                ".fenlalia",
                "usernamecache.json"
            };

            foreach (var item in _selectionRoot.Children.SelectNestedChildren(t => t.Children).Where(t => disabledFiles.Contains(t.Name)))
            {
                item.IsDisabled = true;
                item.IsSelected = false;
            }
        }

        private void CreateTempDir()
        {
            CheckCancellation();

            SetStatus(L.Minecraft_InstallTask_Step_CreatingTempFolder, "Creating temp folder...");
            Progress = 0;

            bool created = false;
            // Tries subfolders named 1, 2, 3 and so on under the export root, which is read again
            // on each pass, and takes the first one that does not exist yet. For example, if 1 and
            // 2 exist, _tempDir becomes the folder named 3. The search stops at the 99th
            // candidate.
            int tries = 0;
            while (!created)
            {
                tries += 1;
                var path = ElectronSettingsManager.Instance.GetSetting<string>((ElectronSettings s) => s.MinecraftSettings.ExportRoot);
                _tempDir = Path.Combine(path, tries.ToString());

                if (!Directory.Exists(_tempDir))
                {
                    created = true;
                }

                // Something is wrong, don't spin forever
                if (tries == 99)
                    return;
            }
            Progress = 100;

            Logger.Info($@"Creating temporary directory at {_tempDir}");
            Directory.CreateDirectory(_tempDir);
        }

        private void CreateManifest()
        {
            CheckCancellation();

            SetStatus(L.Minecraft_InstallTask_Step_WritingManifest, L.Minecraft_InstallTask_Step_WritingManifest);
            Progress = 0;
            Logger.Info("Writing manifest file for export package");

            // Overrides names the folder that CopyOverrideFiles later fills in the temp folder, so
            // the two names must agree.
            _manifest = new MinecraftModpackManifest()
            {
                Name = ProfileName,
                Author = _instance.Author,
                ManifestType = ManifestType.minecraftModpack.ToString(),
                ManifestVersion = 1,
                Version = PackageVersion,
                Overrides = "overrides",
                Minecraft = new MinecraftModpackManifestGameSettings()
                {
                    Version = _instance.GameVersion,
                    ModLoaders = new List<MinecraftModpackManifestModloader>()
                }
            };

            Progress = 20;

            // The primary modloader is added before Files is built because
            // AddFabricResourcesIfNeeded reads the first modloader entry, and First would throw on
            // an empty list.
            var primary = BuildPrimaryModloader();

            Progress = 40;

            _manifest.Minecraft.ModLoaders.Add(primary);

            Progress = 60;

            _manifest.Files = BuildManifestResources();

            Progress = 80;

            // Written into the temp folder so it ends up in the zip alongside the overrides.
            _manifest.Save(Path.Combine(_tempDir, "manifest.json"));

            Progress = 100;
        }

        private List<ManifestResource> BuildManifestResources()
        {
            CheckCancellation();

            SetStatus(L.Minecraft_InstallTask_Step_BuildingFiles, "Choosing files...");
            Logger.Info("Determining files to include in package");

            List<ManifestResource> resources = new List<ManifestResource>();

            // Only addons whose installed file is available and which are not modpacks are listed.
            // Of these, any addon whose installed path equals the path of a deselected item
            // anywhere in the tree is dropped.
            var addons = _instance.InstalledAddons.Where(addon => addon.InstalledFile.IsAvailable && addon.PackageType != GameSectionPackageMapPackageType.ModPack);
            var deselectedItems = _selectionRoot.Children.SelectNestedChildren(t => t.Children).Where(t => t.IsSelected == false);

            var hostedFiles = addons.Where(item => deselectedItems.All(deselected => deselected.Path != item.InstalledFilePath));

            // Each entry refers to the addon only by project id and file id; the required flag
            // comes from the file name on disk.
            resources.AddRange(hostedFiles.Select(addon => new ManifestResource
            {
                ProjectID = addon.ParentAddon.Id,
                FileID = addon.InstalledFile.Id,
                Required = DetermineRequiredFlag(addon.InstalledFile),
            }));

            resources = AddFabricResourcesIfNeeded(resources);
            return resources;
        }

        /// <summary>
        /// If the profile being exported is a Fabric profile, append the Fabric API entry to the manifest.
        /// </summary>
        /// <param name="resources"></param>
        /// <returns></returns>
        private List<ManifestResource> AddFabricResourcesIfNeeded(List<ManifestResource> resources)
        {
            // Relies on CreateManifest having added the primary modloader. For Fabric its ID is
            // already the name extracted by BuildPrimaryModloader.
            var primaryModloader = _manifest.Minecraft.ModLoaders.First();

            ModLoaderType modloaderType = MinecraftModloaderHelpers.GetModloaderTypeFromName(primaryModloader.ID);

            // Not Fabric, don't parse here
            if (modloaderType != ModLoaderType.Fabric)
                return resources;

            // Add Fabric API mod
            bool hasFabricApi = resources.Any(item => item.ProjectID == AddonConstants.kFabricApiModpackId);
            // An existing Fabric API entry is kept as it is. Otherwise the latest Fabric API file
            // for the instance is added and marked required.
            if (hasFabricApi)
                return resources;

            AddonFile latestFabricFile = MinecraftInstallTaskHelper.GetLatestFabricApiFile(_instance);

            resources.Add(new ManifestResource
            {
                ProjectID = AddonConstants.kFabricApiModpackId,
                FileID = latestFabricFile.Id,
                Required = true
            });

            return resources;
        }

        private void BuildAddOnList()
        {
            // Failures here are logged and not rethrown, so a missing mod list does not fail the
            // export.
            try
            {
                SetStatus("Building mod list file...", "Building mod list...");
                Progress = 0;

                string modlistHtml = BuildAddOnListHtml(_manifest.Files);

                File.WriteAllText(Path.Combine(_tempDir, "modlist.html"), modlistHtml, Encoding.UTF8);

                Progress = 100;
            }
            catch(Exception e)
            {
                Logger.Error(e, "Non fatal error writing modlist.html");
            }
        }

        private MinecraftModpackManifestModloader BuildPrimaryModloader()
        {
            MinecraftModpackManifestModloader modLoader = new MinecraftModpackManifestModloader
            {
                Primary = true,
                ID = _instance.BaseModLoader.Name
            };

            ModLoaderType modloaderType = MinecraftModloaderHelpers.GetModloaderTypeFromName(modLoader.ID);

            // Fabric loader names go through ExtractFabricModLoaderName; other loader names are
            // written exactly as the instance reports them.
            if (modloaderType == ModLoaderType.Fabric)
                modLoader.ID = MinecraftModloaderHelpers.ExtractFabricModLoaderName(modLoader.ID);

            return modLoader;
        }

        private string BuildAddOnListHtml(IEnumerable<ManifestResource> files)
        {
            if (files == null)
            {
                Logger.Warn("No hosted files in manifest");
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<ul>");

            // Reuses the input when it already is a list, so it is enumerated only once.
            var fileList = files as IList<ManifestResource> ?? files.ToList();

            // The step uses integer division: with 3 files each step adds 33, so progress ends at
            // 99. With more than 100 files the step is 0.
            var progressInc = fileList.Count > 0 ? 100 / fileList.Count : 0;
            foreach (var file in fileList)
            {
                Progress += progressInc;

                // Both the addon and its file must be found in the addon database; an entry
                // missing either is left out of the list without a log message.
                BrowsableAddon addon = MinecraftAddonDatabase.Instance.GetAddonById(file.ProjectID, true);
                AddonFile fileData = MinecraftAddonDatabase.Instance.GetAddonFileById(file.ProjectID, file.FileID);

                if(addon != null && fileData != null)
                {
                    var addonLabel = string.Format("{0} (by {1})", addon.Name, addon.PrimaryAuthor);
                    var addonLink = addonLabel.WrapHtmlTag($@"a href=""{addon.WebSiteURL}""");
                    var listItem = addonLink.WrapHtmlTag("li");

                    builder.AppendLine(listItem);
                }
            }

            builder.AppendLine("</ul>");
            return builder.ToString();
        }

        private static bool DetermineRequiredFlag(AddonFile file)
        {
            // A file whose on-disk name ends in .disabled, such as mod.jar.disabled, is listed as
            // not required; every other file is listed as required.
            return (file.FileNameOnDisk.EndsWith(".disabled")) ? false : true;
        }

        private void BuildOverrideFile()
        {
            // Copying must finish before zipping because the zip is made from the contents of the
            // temp folder.
            CopyOverrideFiles();
            WriteExportZip();
        }

        private void CopyOverrideFiles()
        {
            CheckCancellation();

            Progress = 0;
            SetStatus(L.Addon_InstallTask_Status_CopyingFiles, L.Addon_InstallTask_Status_CopyingFiles);
            Logger.Info($@"Copying override files to temporary directory");

            // Takes only leaf items (no children) that are not disabled and whose IsSelected is
            // true or null. Folders are recreated from each file's path rather than copied as
            // items.
            List<MinecraftExportSelectionItem> selectedItems = _selectionRoot.Children.SelectNestedChildren(t => t.Children).Where(t => (t.IsSelected == true || t.IsSelected == null) && t.Children.Count == 0 && !t.IsDisabled).ToList();
            // Created before the empty check, so the temp folder has an overrides folder even when
            // nothing is selected.
            var dir = Directory.CreateDirectory(Path.Combine(_tempDir, "overrides"));

            if (selectedItems.Count == 0)
                return;

            Progress = 0;
            foreach (var item in selectedItems)
            {
                CheckCancellation();

                // Parent on diskpath is needed for the override path
                string install = item.Path.Substring(_instance.InstallPath.Length);
                // Keeps the part of the item path after the instance install path, so files land
                // under overrides in the same layout they have in the instance.
                string exportPath = Path.Combine(dir.FullName, install);
                FileInfo newpath = new FileInfo(exportPath);

                if (newpath.Directory != null)
                {
                    newpath.Directory.Create();
                }

                // Items whose path is not an existing file are skipped. File.Copy is called
                // without overwrite, so an existing target throws.
                if (File.Exists(item.Path))
                {
                    Logger.Info(L.Minecraft_InstallTask_Step_CopyingFileMask.FormatWith(Path.GetFileName(item.Path)));
                    File.Copy(item.Path, exportPath);
                }
            }

            Progress = 100;
        }

        private void WriteExportZip()
        {
            CheckCancellation();

            // Zip it up and save it
            SetStatus(L.Minecraft_InstallTask_Step_WritingExportFile, L.Minecraft_InstallTask_Step_WritingExportFile);
            Progress = 0;
            string zippath = _path;

            // Zips the entire temp folder, including manifest.json and modlist.html, to the export
            // path; progress and errors are reported through the two callbacks.
            ZipUtils.Zip(new DirectoryInfo(_tempDir),
                new FileInfo(zippath),
                onSaveProgress: OnZipFileSaveProgress,
                onError: OnZipFileError);
        }

        #region Event handlers

        private void OnCompleted(InstallTaskCompletedEventArgs args)
        {
            try
            {
                // Cleanup runs whatever the completion reason. A failed delete is only logged, so
                // the completion event is still published.
                DeleteFolder(new DirectoryInfo(_tempDir));
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error in final cleanup.");
            }

            if (_instance != null)
            {
                // Passes on the exception message, or an empty string when there is none; the
                // error reason is always Unknown.
                MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, (args.Exception != null) ? args.Exception.Message : string.Empty, _instance.Guid.ToString(), InstallTaskErrorReason.Unknown, nameof(MinecraftInstanceExportInstallTask)));
            }
        }

        /// <summary>
        /// Propagates progress for adding files to the zip being built
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="fileName"></param>
        /// <param name="numSaved"></param>
        /// <param name="total"></param>
        private void OnZipFileSaveProgress(ZipProgressEventType eventType, string fileName, int numSaved, int total)
        {
            try
            {
                // Saving_Started resets the title and progress. An event with no file name stops
                // after this check.
                if (eventType == ZipProgressEventType.Saving_Started)
                {
                    StatusTitle = "Compressing Package";
                    Progress = 0;
                }

                // Nothing to do here...
                if (fileName == null)
                {
                    return;
                }

                switch (eventType)
                {
                    case ZipProgressEventType.Saving_BeforeWriteEntry:
                        CheckCancellation();
                        break;

                    // Progress jumps to 100 after each entry rather than growing with numSaved and
                    // total.
                    case ZipProgressEventType.Saving_AfterWriteEntry:
                        Progress = 100;
                        break;
                }
            }
            catch(Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Logs error and cancels, as file failing to save means export failed
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="ex"></param>
        private void OnZipFileError(string fileName, Exception ex)
        {
            Logger.Error(ex, $@"Profile export failed. Error writing {fileName}");
            Cancel();
        }
        #endregion
    }
}
