/*
 * Installs one addon into a game instance as an install task. Run picks the file id, using the
 * latest file when none was given, and fetches the file record from the addon service. It can
 * install dependencies as child tasks, then downloads the archive to a temp zip and unzips it
 * unless the package is single-file or mod. Next it creates or reuses the addon instance, opens
 * the mod package, waits for a license answer if there is one, runs the package script or copies
 * the default files, writes the manifest and finishes the instance. User input arrives through the
 * token's UserInputReceived event and is sent to license handling, the script engine or
 * cancellation. The root task's Completed handler writes the final state to the shared token, and
 * a finally block removes the temp files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Dratavo.Addon.Support;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Common.Extensions;
using Dratavo.FenlaLia.Localization;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Addons.ServiceClient;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games;
using Dratavo.Radium.InstallManagement.Cmod2.Models;
using Dratavo.Radium.Utilities;

namespace Dratavo.Radium.InstallManagement.Cmod2
{
    public class AddOnInstallTaskCmod2<TAddon> : BaseInstallTask where TAddon : AddonInstance
    {
        /// <summary>
        /// Twenty minutes (1200 seconds); WaitForLicenseAgreement fails the install with a
        /// TimeoutException if no answer arrives within this time.
        /// </summary>
        private const int UserWaitTimeoutInSeconds = 20 * 60;
        public const string HashFilename = ".dratavo-hash";
        public int ID { get; set; }

        public string KindIconPath => "/ClientIcons/AddOnIcon.png";
        public string Name => Addon.Name;
        private string _fileSize = string.Empty;
        public string Description => InstallFile.FileName;
        public DateTime DownloadDate { get; set; }
        public string Empty => string.Empty;

        public string FileSize
        {
            get => _fileSize;
            set => _fileSize = value;
        }

        public WebHeaderCollection AdditionalHeaders { get; set; }
        public BaseAddon Addon { get; set; }

        public Guid GameInstanceId { get; set; }

        /// <summary>
        /// Looked up in the database on every access, so it returns whatever the database gives for
        /// GameInstanceId, possibly null; Run checks for null before doing anything else.
        /// </summary>
        public IGameInstance GameInstance => GameInstanceDatabase.Instance.GetByGuid(GameInstanceId);

        public AddonFile InstallFile { get; set; }

        public PackageInstance InstallPackage { get; set; }

        /// <summary>
        /// Zero means no file was chosen: the constructor leaves it at 0 when addonFileID is null,
        /// and Run then resolves the latest file and stores its id here. IsSameAs also compares
        /// this value.
        /// </summary>
        private int _addonFileID;
        private readonly bool _installDependencies;
        private readonly bool _resetTokenWhenDone;
        private readonly DirectoryInfo _installPath;
        /// <summary>
        /// _zippedFilename is set by DoDownload and _unzippedFolder by DoUnzip; each cleanup step
        /// returns early while its path is null or no longer exists on disk.
        /// </summary>
        private string _zippedFilename;
        private string _unzippedFolder;
        private string _backupFolder;
        /// <summary>
        /// Created only while WaitForLicenseAgreement blocks; ProcessLicenseAgreement,
        /// ProcessUserInput or CancelUserInput set it to release the waiting thread, and DoCleanup
        /// closes it.
        /// </summary>
        private ManualResetEvent _waitHandle;
        private bool _scriptRan;
        /// <summary>
        /// Non-null only between DoStartScript and OnScriptComplete; the input handlers use it to
        /// forward choices, OK responses and cancels to the running script.
        /// </summary>
        private JSEngine _scriptEngine;

        /// <summary>
        /// Installed for a new addon, switched to Updated at the end of the constructor when the
        /// addon passed in is already an AddonInstance.
        /// </summary>
        public InstalledAddonsChangedReason _changeReason = InstalledAddonsChangedReason.Installed;

        private static readonly LogCategory Logger = new LogCategory("AddonInstalltask");

        /// <summary>
        /// Checks the arguments and binds this task's token to the addon. It works out the install
        /// path: an explicit path is used as given; otherwise a BrowsableAddon uses the game
        /// instance's addon install path and an AddonInstance reuses its FullPath. A null
        /// addonFileID leaves _addonFileID at 0 so that Run picks the latest file.
        /// </summary>
        public AddOnInstallTaskCmod2(IInstallTask parentInstallTask, Guid gameInstanceID, BaseAddon addon,
            int? addonFileID, DirectoryInfo installPath = null, bool resetTokenWhenDone = true,
            WebHeaderCollection additionalHeaders = null, bool installDependencies = true,
            InstallTaskReportsStatusType? reportsStatus = null)
            : base(parentInstallTask, reportsStatus)
        {
            if (gameInstanceID == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(gameInstanceID));
            }

            if (addon == null)
            {
                throw new ArgumentNullException(nameof(addon));
            }

            // Null is allowed and means the latest file, but an explicit id of 0 or less is
            // rejected.
            if (addonFileID != null && addonFileID <= 0)
            {
                throw new ArgumentNullException(nameof(addonFileID));
            }

            ID = Utility.UniqueNumber;
            Addon = addon;

            // Both the addon passed in and the database copy fetched below get this task's token,
            // so progress and cancel state can be read from either object.
            Addon.InstallToken = Token;
            var addonDb = AddonDatabaseManager.Instance.GetDatabase();
            var addonFound = addonDb.GetAddonById(addon.ID, true);
            addonFound.InstallToken = Token;
            DownloadDate = DateTime.UtcNow;
            Progress = 0;
            GameInstanceId = gameInstanceID;
            _resetTokenWhenDone = resetTokenWhenDone;

            // These branches run only when no path was passed; a path that cannot be derived for
            // either addon type makes the constructor throw.
            if (installPath == null && addon is BrowsableAddon)
            {
                installPath = GameInstance.GetAddonInstallPath(addon);
            }
            else if (installPath == null && addon is AddonInstance)
            {
                installPath = (addon as AddonInstance).FullPath;
            }

            if (installPath == null)
            {
                throw new ArgumentNullException(nameof(installPath));
            }

            if (addonFileID != null)
            {
                _addonFileID = (int)addonFileID;
            }

            _installPath = installPath;
            _installDependencies = installDependencies;

            AdditionalHeaders = additionalHeaders;

            // Only the root task subscribes, so the token is finalized once for the whole tree of
            // dependency tasks and not by each child.
            if (RootInstallTask == this)
            {
                RootInstallTask.Completed += RootInstallTaskOnCompleted;
            }

            Token.RollupProgress = true;
            // Removed again in DoCleanup, so input events are routed only while the task is
            // running.
            Token.UserInputReceived += TokenOnUserInputReceived;
            _changeReason = (addon is AddonInstance)
                ? InstalledAddonsChangedReason.Updated
                : InstalledAddonsChangedReason.Installed;
        }

        /// <summary>
        /// Routes user input by type: a license answer, a script choice (ignored when no script
        /// engine exists), a cancel, or an OK for a pending script message. Any other type is
        /// ignored.
        /// </summary>
        private void TokenOnUserInputReceived(object sender, InstallTokenUserInputEventArgs e)
        {
            switch (e.Type)
            {
                case InstallTokenUserInputType.LicenseAgreement:
                    ProcessLicenseAgreement(e.Value);
                    break;
                case InstallTokenUserInputType.SelectValue:
                    _scriptEngine?.PromptChoiceReturn(e.Value);
                    break;
                case InstallTokenUserInputType.Cancel:
                    CancelUserInput();
                    break;
                case InstallTokenUserInputType.Ok:
                    ProcessScriptUserMessageReturn();
                    break;
            }
        }

        /// <summary>
        /// Turns the root task's outcome into token state. Success marks the token successful at
        /// progress 1 and saves the game instance to disk. Cancel and error both mark the token
        /// inactive and complete. On error the reason starts as General and becomes IOException or
        /// Permissions according to the exception type.
        /// </summary>
        private void RootInstallTaskOnCompleted(InstallTaskCompletedEventArgs args)
        {
            var gameInstance = GameInstance;

            if (gameInstance != null && Addon != null)
            {
                var installedAddon = gameInstance.GetAddonById(Addon.ID);
            }

            switch (args.Reason)
            {
                case InstallTaskCompletionReason.Successful:
                    if (gameInstance != null)
                    {
                        Token.CompletionResult = InstallTaskCompletionReason.Successful;
                        Token.Progress = 1;
                        gameInstance.SaveToDisk();
                    }

                    if (Addon != null)
                    {
                        AddonExtensions.PrimaryCategory(Addon.ParentAddon);
                    }

                    break;
                case InstallTaskCompletionReason.Cancelled:
                    SetStatus("Cancelling...", "Cancelling...");
                    Token.IsActive = false;
                    Token.CompletionResult = InstallTaskCompletionReason.Cancelled;
                    Token.IsComplete = true;
                    break;
                case InstallTaskCompletionReason.Error:
                    // Without a game instance the error case leaves the token unchanged.
                    if (gameInstance != null)
                    {
                        SetStatus("Cancelling...", "Cancelling...");
                        Token.ErrorReason = InstallTaskErrorReason.General;

                        if (args.Exception is IOException)
                        {
                            Token.ErrorReason = InstallTaskErrorReason.IOException;
                        }

                        if (args.Exception is UnauthorizedAccessException)
                        {
                            Token.ErrorReason = InstallTaskErrorReason.Permissions;
                        }

                        Token.IsActive = false;
                        // Generic text when the completion carries no exception; otherwise the
                        // exception's own message is shown.
                        Token.ErrorText = args.Exception == null
                            ? "Addon installation failed"
                            : args.Exception.Message;
                        Token.CompletionResult = InstallTaskCompletionReason.Error;
                        Token.IsComplete = true;
                    }

                    break;
            }
        }

        /// <summary>
        /// Fetches the file record for Addon.ID and _addonFileID from the addon service, logs it
        /// and stores it in InstallFile, which the download, dependency and finish steps all read.
        /// A null response stops the install.
        /// </summary>
        protected void DoGetAddOnfile()
        {
            SetStatus(
                Dratavo_Radium_Localization_L.Addon_InstallTask_Status_GetFromService,
                "Getting file...");

            var addonFile = AddonServiceClient.Instance.GetAddonFile(Addon.ID, _addonFileID).Response;

            if (addonFile is null)
            {
                // Addon?.ID ?? -1 keeps the message buildable even when Addon is null.
                throw new Exception(
                    $"Unable to get file: AddonID: {Addon?.ID ?? -1}, FileID: {_addonFileID}");
            }

            Logger.Info($"Installing file - FileId: {addonFile.Id}, FileName: {addonFile.FileName}, DownloadURL: {addonFile.DownloadUrl}");

            InstallFile = addonFile;
        }

        /// <summary>
        /// Downloads InstallFile.DownloadUrl into a new temp .zip path. The path is kept so DoUnzip
        /// can read it and DoCleanupZip can delete it. A relative or malformed URL makes the Uri
        /// constructor throw before any download starts.
        /// </summary>
        private void DoDownload()
        {
            if (Addon == null)
            {
                throw new Exception("Addon should not be null", new NullReferenceException());
            }

            if (InstallFile == null)
            {
                throw new Exception("AddonFile should not be null", new NullReferenceException());
            }

            _zippedFilename = Utility.GetNextTempfile(".zip");

            SetStatus(Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DownloadingMask.FormatWith(Addon.Name),
                "Downloading...");

            Download(new Uri(InstallFile.DownloadUrl, UriKind.Absolute), _zippedFilename, AdditionalHeaders,
                ReportsStatusType, 2, 10);
        }

        private void DoUnzip()
        {
            // SingleFile and Mod packages are not extracted, so _unzippedFolder stays null for
            // them.
            if (Addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.SingleFile ||
                Addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.Mod)
            {
                return;
            }

            CheckCancellation();

            SetStatus(Dratavo_Radium_Localization_L.Addon_InstallTask_Status_UnzippingMask.FormatWith(Addon.Name),
                "Unzipping...");

            // Each extraction goes into its own folder under the temp path, named by a fresh
            // unique number, so concurrent tasks do not share folders.
            _unzippedFolder = Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString());

            Unzip(new FileInfo(_zippedFilename), new DirectoryInfo(_unzippedFolder), null, ReportsStatusType, 10);
        }

        /// <summary>
        /// Installs dependencies and returns a list of any dependencies that couldn't be installed
        /// </summary>
        private List<BrowsableAddon> DoInstallDependencies()
        {
            // A dependency entry that points back at this addon is dropped, so the addon is not
            // installed as its own child.
            var dependencies = (from a in InstallFile.Dependencies
                where a.AddonId != Addon.ID
                select a).ToArray();

            var dependencyAddonIDs = (from p in dependencies select p.AddonId).ToList();
            // Refreshes the cached records for all dependency ids in one call before they are
            // looked up one by one below.
            GameInstance.AddonDatabase.UpdateCache(dependencyAddonIDs, false);
            var failedToInstall = new List<BrowsableAddon>();

            foreach (var dependency in dependencies)
            {
                // A dependency is skipped when it is already installed or when IsAcceptable
                // rejects it for this install file.
                if (!GameInstance.IsAddonInstalled(dependency.AddonId) && dependency.IsAcceptable(InstallFile))
                {
                    var dependencyAddon = GameInstance.AddonDatabase.GetAddonById(dependency.AddonId, true);

                    // A dependency id missing from the database stops the whole install, not just
                    // this dependency.
                    if (dependencyAddon == null)
                    {
                        throw new Exception(
                            "Unable to install dependency. The following addon ID could not be found in the database: " +
                            dependency.AddonId);
                    }

                    var dependencyFile = GameInstance.GetLatestFile(dependencyAddon, true);

                    // With no latest file the dependency is recorded as failed. For a normal file
                    // the install stops with FailedMissingDependencyFiles. For an alternate file
                    // the loop goes on, and Run later reports SuccessMissingDependencyFiles with
                    // this list.
                    if (dependencyFile == null)
                    {
                        failedToInstall.Add(dependencyAddon);

                        if (!InstallFile.IsAlternate)
                        {
                            var completionResult = new AddonInstallCompletedEventArgs(null,
                                AddonInstallCode.FailedMissingDependencyFiles,
                                GameInstance.IsAddonInstalled(Addon.ID),
                                $"Unable to install dependency. A latest file could not be found for the following addon ID: {dependency.AddonId}");

                            throw new InstallTaskFailedException(
                                new Exception(
                                    $"Install failed. Unable to install the following addon dependency:\r\n\t'{dependencyAddon.Name}' - {dependencyAddon.WebSiteURL}"),
                                completionResult, completionResult.Message);
                        }
                    }
                    else
                    {
                        // Each dependency becomes a child task with this task as its parent,
                        // reusing the game instance, the token-reset setting and the extra
                        // headers, and pinned to the dependency's latest file id.
                        var dependencyTask =
                            new AddOnInstallTask<TAddon>(this, GameInstanceId, dependencyAddon,
                                (int)dependencyFile.Id, null, _resetTokenWhenDone, AdditionalHeaders, true, null, false);

                        RunChild(dependencyTask);
                    }
                }
            }

            return failedToInstall;
        }

        /// <summary>
        /// An addon that is already an AddonInstance (the update case) is reused; otherwise the
        /// game instance creates one for InstallFile. The cast throws InvalidCastException if the
        /// result is not a TAddon.
        /// </summary>
        private TAddon DoCreateAddonInstance()
        {
            return (TAddon)(Addon as AddonInstance ?? GameInstance.CreateAddonInstance(Addon.ID, InstallFile));
        }

        /// <summary>
        /// On success it stamps the update dates, stores the installed file, marks the instance
        /// RecentlyUpdated unless it is Ignored, and passes the instance to the game instance. On
        /// failure it uninstalls the instance when IsValidInstall reports it as incomplete.
        /// </summary>
        private void DoFinish(AddonInstance addonInstance, bool successful, bool userCancel = false)
        {
            if (successful)
            {
                addonInstance.DateUpdated = DateTime.UtcNow;
                addonInstance.DateLastUpdateAttempted = addonInstance.DateUpdated;
                addonInstance.InstalledFile = InstallFile;

                if (addonInstance.Status != AddonStatus.Ignored)
                {
                    addonInstance.SetStatus(AddonStatus.RecentlyUpdated, false);
                }

                // For Folder and ModPack packages, which DoUnzip does extract, the category
                // section gets the game install path as its directory when it has none and the
                // extracted folder has at least one named subfolder.
                if (Addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.Folder ||
                    Addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.ModPack)
                {
                    var dirs = Directory.GetDirectories(_unzippedFolder);
                    foreach (var dir in dirs)
                    {
                        if (string.IsNullOrEmpty(Path.GetFileName(dir)) == false)
                        {
                            var categorySection = Addon.ParentAddon.CategorySection;

                            if (categorySection.Directory == null)
                            {
                                categorySection.SetDirectory(GameInstance.InstallPath);
                            }
                        }
                    }
                }

                GameInstance.ProcessInstalledAddon(addonInstance);

                // Completes the token here for the root task or when this task installs
                // dependencies; otherwise the token is left as it is.
                if (IsRootTask || _installDependencies)
                {
                    Token.IsActive = false;
                    Token.Progress = 100;
                    Token.IsComplete = true;
                }

                // Detaches the token from the addon unless the caller asked to keep it after the
                // install.
                if (_resetTokenWhenDone)
                {
                    Addon.InstallToken = null;
                }
            }
            else
            {
                if (!addonInstance.IsValidInstall())
                {
                    addonInstance.Uninstall(true, true, false, true);
                }
            }
        }

        /// <summary>
        /// Deletes the temp zip with up to three attempts and a 500 ms pause after each failure.
        /// For example, if the file is locked on the first try and free on the second, the method
        /// returns after about 500 ms. Only after three failures is the last exception logged.
        /// </summary>
        private void DoCleanupZip()
        {
            if (_zippedFilename == null || !File.Exists(_zippedFilename))
            {
                return;
            }

            SetStatus(Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTemporaryZip,
                Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTemporaryZip);

            Exception deletionException = null;

            for (var i = 1; i <= 3; i++)
            {
                try
                {
                    File.Delete(_zippedFilename);
                }
                catch (Exception ex)
                {
                    deletionException = ex;
                    Thread.Sleep(500);
                    continue;
                }

                // Reached only when File.Delete did not throw, which ends the retry loop.
                return;
            }

            Logger.Error(deletionException, "Unable to delete downloaded package");
        }

        private void DoCleanupBackup()
        {
            if (_backupFolder == null || !Directory.Exists(_backupFolder))
            {
                return;
            }

            SetStatus(Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingBackupFolder,
                Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingBackupFolder);

            DeleteFolder(new DirectoryInfo(_backupFolder), null, true);
        }

        private void DoCleanupUnzipped()
        {
            if (_unzippedFolder == null || !Directory.Exists(_unzippedFolder))
            {
                return;
            }

            SetStatus(Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTempFolder,
                Dratavo_Radium_Localization_L.Addon_InstallTask_Status_DeletingTempFolder);

            var unzippedFolder = new DirectoryInfo(_unzippedFolder);

            // Status reporting is turned off for this deletion.
            DeleteFolder(unzippedFolder, null, true, reportsStatus: InstallTaskReportsStatusType.None);
        }

        /// <summary>
        /// Unsubscribes first so input that arrives after cleanup is not routed to a closed wait
        /// handle. Each delete step has its own try block, so one failure does not skip the others.
        /// Because this runs in Run's finally block, an escaping exception would replace Run's
        /// original exception.
        /// </summary>
        private void DoCleanup()
        {
            Token.UserInputReceived -= TokenOnUserInputReceived;

            if (_waitHandle != null)
            {
                _waitHandle.Close();
            }

            try
            {
                DoCleanupZip();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to delete downloaded package");
            }

            try
            {
                DoCleanupBackup();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to delete backup folder");
            }

            try
            {
                DoCleanupUnzipped();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to delete unzipped folder");
            }
        }

        /// <summary>
        /// Deletes the instance's existing files, then opens the package from the extracted folder.
        /// The target game path is the game install path joined with the category section path. If
        /// the package has a license, the thread blocks until the user answers; otherwise the
        /// license counts as accepted. Installation then starts.
        /// </summary>
        private void DoProcessPackage(AddonInstance instance)
        {
            instance.DeleteFiles();

            Token.SetStatus("Reading install package", "Installing...", null);

            var gamePath = Path.Combine(GameInstance.InstallPath, Addon.ParentAddon.CategorySection.Path);

            InstallPackage = PackageInstance.OpenPackage

                (_unzippedFolder, GameInstance.Game.Name, gamePath, GameInstance.GameTypeID, Addon.Name, GameInstance.InstallPath);

            // A package that cannot be read stops the install with a general exception that wraps
            // an IOException.
            if (InstallPackage == null)
            {
                throw new Exception("Cannot read Dratavo mod package", new IOException());
            }

            if (InstallPackage.License != null)
            {
                WaitForLicenseAgreement();
            }
            else
            {
                InstallPackage.LicenseStatus = true;
            }

            DoBeginInstallPackage();
        }

        /// <summary>
        /// Runs after the license step. A declined license cancels the task. Otherwise the package
        /// script runs when ScriptInstall is present and _scriptRan is false; in all other cases
        /// only the default package files are copied.
        /// </summary>
        private void DoBeginInstallPackage()
        {
            Token.SetStatus("Running installation script", "Installing...", null);

            // Stays false when the answer did not parse as true, because ProcessLicenseAgreement
            // stores the parsed value.
            if (!InstallPackage.LicenseStatus)
            {
                Logger.Info("User declined to accept license agreement. Cancelling installation.");
                Cancel();
                return;
            }

            if (InstallPackage.ScriptInstall != null && !_scriptRan)
            {
                DoStartScript();
            }
            else
            {
                DoFileInstall(null);
            }
        }

        /// <summary>
        /// Creates the script engine for this package, game instance and addon id. Its result comes
        /// back through OnScriptComplete along with the list of files the script chose.
        /// </summary>
        private void DoStartScript()
        {
            Token.SetStatus("Processing package script", "Running...", null);
            _scriptEngine = new JSEngine(InstallPackage, GameInstance, Addon.ID);
            _scriptEngine.ScriptComplete += OnScriptComplete;
            _scriptEngine.Start();
        }

        /// <summary>
        /// Unsubscribes and clears the engine first, so the input handlers stop forwarding to it.
        /// Successful copies the script's files along with the default files, Cancelled cancels the
        /// task, and Failed throws InstallTaskFailedException. Any other state does nothing.
        /// </summary>
        private void OnScriptComplete(List<FileData> fileDatas, EPackageInstallState ePackageInstallState)
        {
            _scriptEngine.ScriptComplete -= OnScriptComplete;
            _scriptEngine = null;

            switch (ePackageInstallState)
            {
                case EPackageInstallState.Successful:
                    DoFileInstall(fileDatas);
                    break;
                case EPackageInstallState.Cancelled:
                    Cancel();
                    break;
                case EPackageInstallState.Failed:
                    throw new InstallTaskFailedException(
                        new Exception("Script execution failed, see log for details."));
                default:
                    break;
            }
        }


        /// <summary>
        /// Builds the copy list: the script's files, if any, followed by each package file not
        /// marked to skip. Every path is resolved against the game root and game path and rejected
        /// if it falls outside the game root. It copies each file, then fills in missing
        /// fingerprints, fingerprints the manifest and writes it. Errors are logged with full
        /// details and rethrown.
        /// </summary>
        private void DoFileInstall(List<FileData> fileList)
        {
            try
            {
                CheckCancellation();
                Token.SetStatus("Copying Files", "Copying...", null);

                var filesCompleted = 0;
                var completedPercent = 0.0;

                if (fileList == null)
                {
                    fileList = new List<FileData>();
                }

                double totalFilesToCopy = fileList.Count + InstallPackage.Files.Count + fileList.Count;

                foreach (var packageFile in InstallPackage.Files)
                {
                    // Only a DefaultInstall of false skips the file.
                    if (packageFile.DefaultInstall is false)
                    {
                        continue;
                    }

                    var relativePath = CmodUtils.GetCombinedPath(InstallPackage.GameRootPath, InstallPackage.GamePath,
                        packageFile.RelativePath);

                    // Guards against relative paths that climb out of the game folder. For
                    // example, root C:\Games\G with "..\..\x.dll" resolves to C:\x.dll, which
                    // fails the check and throws.
                    if (!IsInsideFolder(relativePath, InstallPackage.GameRootPath))
                    {
                        throw new IOException(
                            $"Package file '{packageFile.RelativePath}' resolves outside of the game folder.");
                    }

                    fileList.Add(new FileData(packageFile.FullPath, relativePath));
                }

                CheckCancellation();

                foreach (var fileData in fileList)
                {
                    CheckCancellation();
                    filesCompleted++;
                    // Progress is a share of totalFilesToCopy. For example, file 3 of a total of 6
                    // gives 0.5 and so Progress 50. The int count is divided by a double, so the
                    // result keeps its fraction.
                    completedPercent = filesCompleted / totalFilesToCopy;
                    Token.Progress = (int)(completedPercent * 100);
                    // GetDirectoryName returns null for a root path; mapping that to an empty
                    // string skips directory creation.
                    var directory = Path.GetDirectoryName(fileData.TargetFile) ?? string.Empty;

                    if (directory.Length > 0)
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // A file whose source and target are the same path is not copied onto itself;
                    // any other existing target is overwritten.
                    if (fileData.SourceFile != fileData.TargetFile)
                    {
                        File.Copy(fileData.SourceFile, fileData.TargetFile, true);
                    }
                }

                foreach (var packageFile in InstallPackage.Files)
                {
                    filesCompleted++;
                    completedPercent = filesCompleted / totalFilesToCopy;

                    // A fingerprint of 0 is treated as not yet computed.
                    if (packageFile.Fingerprint == 0)
                    {
                        packageFile.Fingerprint = CmodUtils.GetFileFingerprint(packageFile.FullPath);
                    }
                }
                
                InstallPackage.ManifestFingerprint = CmodUtils.GetFileFingerprint(InstallPackage.ManifestFile);
                InstallPackage.WriteManifest();
            }
            catch (Exception ex)
            {
                Logger.Error("Dratavo Mod Install - An error occured while installing a mod. Details: {0}",
                    ex.CompleteDetails());
                // A bare throw rethrows the same exception with its original stack trace, so the
                // task still fails after logging.
                throw;
            }
        }

        /// <summary>
        /// Makes both paths absolute and ends the base with exactly one separator, so a sibling
        /// folder does not match. For example, C:\Games\G2\a.dll does not start with C:\Games\G\.
        /// The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string path, string baseFolder)
        {
            var basePath = Path.GetFullPath(baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Blocks the install thread until a handler sets the wait handle or 20 minutes pass.
        /// Cancellation is checked both before and after the wait, so a cancel is handled before
        /// the timeout is examined. WaitOne returns false only on timeout, which fails the install.
        /// </summary>
        private void WaitForLicenseAgreement()
        {
            CheckCancellation();

            Token.SetStatus("Waiting for User Input", "Waiting...", null);

            Logger.Info("Waiting for user to respond to license agreement.");
            // A new unsignalled event for each wait, stored in the field so the input handlers can
            // set it.
            _waitHandle = new ManualResetEvent(false);
            var result = _waitHandle.WaitOne(TimeSpan.FromSeconds(UserWaitTimeoutInSeconds));

            CheckCancellation();

            if (!result)
            {
                throw new InstallTaskFailedException(
                    new TimeoutException("Installation timed out waiting for user input"));
            }
        }

        /// <summary>
        /// Releases a pending wait whatever the type and value are; the value is only written to
        /// the log.
        /// </summary>
        public void ProcessUserInput(InstallTokenUserInputType type, string value)
        {
            Logger.Info("Processing user input for install task {0} - '{1}'".FormatWith(type, value));

            if (_waitHandle != null)
            {
                _waitHandle.Set();
                CheckCancellation();
            }
        }

        /// <summary>
        /// Ignored until a package is open. bool.TryParse accepts "true" in any case; anything
        /// else, including null, leaves result false. The wait is then released so
        /// DoBeginInstallPackage reads the stored status.
        /// </summary>
        public void ProcessLicenseAgreement(string response)
        {
            if (InstallPackage == null)
            {
                return;
            }

            var result = false;

            bool.TryParse(response, out result);
            InstallPackage.LicenseStatus = result;

            if (_waitHandle != null)
            {
                _waitHandle.Set();
                CheckCancellation();
            }
        }

        /// <summary>
        /// Forwards an OK to the script only while the engine exists and reports that it is
        /// running.
        /// </summary>
        public void ProcessScriptUserMessageReturn()
        {
            if (_scriptEngine == null || !_scriptEngine.IsRunning)
            {
                return;
            }

            _scriptEngine.UserMessageReturn();
            CheckCancellation();
        }

        /// <summary>
        /// Releases any license wait and any script prompt, then cancels this task's token and the
        /// addon's token and marks the addon's token inactive.
        /// </summary>
        public void CancelUserInput()
        {
            if (_waitHandle != null)
            {
                _waitHandle.Set();
            }

            if (_scriptEngine != null && _scriptEngine.IsRunning)
            {
                _scriptEngine.CancelUserInput();
            }

            Token.Cancel();
            Addon.InstallToken.Cancel();
            Addon.InstallToken.IsActive = false;
        }

        /// <summary>
        /// For an update of an existing instance, stamps DateLastUpdateAttempted when the task
        /// completes with an error, including failures where DoFinish never ran.
        /// </summary>
        private void AttachUpdateFailureHandler()
        {
            var instance = Addon as AddonInstance;

            if (instance == null)
            {
                return;
            }

            Completed += args =>
            {
                if (args.Reason == InstallTaskCompletionReason.Error)
                {
                    instance.DateLastUpdateAttempted = DateTime.UtcNow;
                }
            };
        }

        /// <summary>
        /// Two tasks are the same when both are this type with the same game instance, addon id and
        /// file id. A task still at file id 0 does not match one given an explicit id, even if that
        /// id is the latest file.
        /// </summary>
        public override bool IsSameAs(IInstallTask installTask)
        {
            var cmod2Task = installTask as AddOnInstallTaskCmod2<TAddon>;
            return cmod2Task != null && GameInstanceId == cmod2Task.GameInstanceId && Addon.ID == cmod2Task.Addon.ID &&
                   _addonFileID == cmod2Task._addonFileID;
        }

        /// <summary>
        /// Returns AddonInstallCompletedEventArgs describing the result. Any exception escapes to
        /// the caller after DoCleanup runs in the finally block.
        /// </summary>
        public override object Run()
        {
            try
            {
                if (GameInstance == null)
                {
                    throw new InvalidOperationException("You cannot install an addon to a non-existent game instance!");
                }

                AttachUpdateFailureHandler();

                // With no explicit file, the latest file is used. If a scan result exists for its
                // package fingerprint, the scanned folder name is copied into FileNameOnDisk
                // before the id is stored.
                if (_addonFileID == 0)
                {
                    SetStatus(Dratavo_Radium_Localization_L.Addon_InstallTask_Status_FindingLatest,
                        "Determining file...");
                    var file = GameInstance.GetLatestFile(Addon, true);

                    if (file == null)
                    {
                        throw new ArgumentNullException(nameof(file));
                    }

                    var scanResult = GameInstance.GetScanResultByFingerprint(file.PackageFingerprint);

                    if (scanResult != null)
                    {
                        file.FileNameOnDisk = scanResult.Foldername;
                    }

                    _addonFileID = file.Id;
                }

                // A caller may set InstallFile beforehand; the service is queried only when it is
                // still null.
                if (InstallFile == null)
                {
                    DoGetAddOnfile();
                }

                List<BrowsableAddon> failedToInstallDependency = null;

                if (_installDependencies)
                {
                    failedToInstallDependency = DoInstallDependencies();
                }

                // A dependency task (not the root) whose file has any module reporting a working
                // copy at the install path skips the download. It returns the existing instance,
                // or a newly created one, with SuccessSkipWorkingCopy.
                if (!IsRootTask && InstallFile != null &&
                    InstallFile.Modules.Any(module => module.IsWorkingCopy(_installPath.ToString())))
                {
                    var nestedAddon = GameInstance.GetAddonById(Addon.ID) ?? DoCreateAddonInstance();
                    return new AddonInstallCompletedEventArgs(nestedAddon,
                        AddonInstallCode.SuccessSkipWorkingCopy, false);
                }

                DoDownload();
                DoUnzip();

                var instance = DoCreateAddonInstance();
                DoProcessPackage(instance);
                DoFinish(instance, true);

                // Dependencies that had no latest file, which is possible only for alternate
                // files, turn success into a warning. The message lists each one's website URL in
                // Hyperlink tags, one per line with a leading dash.
                if (failedToInstallDependency != null && failedToInstallDependency.Any())
                {
                    var successWithWarning =
                        $"Install successful, but incomplete.\r\n\r\nThe following dependencies must be installed manually: \r\n\r\n- {string.Join("\r\n- ", failedToInstallDependency.Select(d => d.WebSiteURL).Select(l => $"<Hyperlink>{l}</Hyperlink>"))}";
                    return new AddonInstallCompletedEventArgs(instance,
                        AddonInstallCode.SuccessMissingDependencyFiles,
                        GameInstance.IsAddonInstalled(Addon.ID), successWithWarning);
                }

                return new AddonInstallCompletedEventArgs(instance, AddonInstallCode.Success,
                    GameInstance.IsAddonInstalled(Addon.ID));
            }
            finally
            {
                DoCleanup();
            }
        }
    }
}
