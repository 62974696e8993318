/*
 * Tracks one installed mod for one game instance and works out its update state. Descriptive
 * fields prefer the live project record over locally stored copies, and the latest available file
 * is fetched lazily through the update service. That latest file feeds HasUpdate, which drives
 * both the status refresh and the auto-update rules. Per-mod preferences override the game
 * instance's defaults. State changes are published as change events through the event bus. The
 * class also checks, enables or disables, and deletes the installed files on disk, with different
 * rules for each package type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Dratavo.Domain.Events.Projects;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Extensions;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Radium.Core;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Addons
{
    [Obfuscation(Exclude = true)]
    public class AddonInstance : IModInstance, IProjectInstance
    {
        /// <summary>
        /// One shared log category for every instance; errors from disk access, latest-file lookups
        /// and validation are written here rather than thrown, except where a method rethrows.
        /// </summary>
        private static readonly Dratavo.Logging.LogCategory Logger = new Dratavo.Logging.LogCategory("AddonInstance");

        public DateTime DateInstalled { get; private set; } = DateTime.UtcNow;
        /// <summary>
        /// Filled elsewhere; DeleteInstallScriptFiles deletes each listed path and then empties the
        /// list.
        /// </summary>
        public List<string> InstalledTargets { get; private set; } = new List<string>();

        /// <summary>
        /// Parameterless constructor; it leaves every property at its default, so GameInstanceID
        /// stays empty until it is assigned.
        /// </summary>
        public AddonInstance()
        {
            
        }

        /// <summary>
        /// The order of assignments matters here: IsLocal reads ModSource, and ModFolderDir and Mod
        /// read GameInstance and ModID. ModSource and ModID must be set before the working-copy and
        /// disabled-module checks below use them.
        /// </summary>
        public AddonInstance(
            int addonID, 
            ProjectFile addonFile, 
            IGameInstance gameInstance, 
            string name = null, 
            string authorName = null, 
            bool isMigrating = false, 
            ProjectSourceType modSource = ProjectSourceType.LandeZo)
        {
            this.GameInstanceID = gameInstance.Guid;
            this._gameInstance = gameInstance;

            this.DateInstalled = DateTime.UtcNow;
            this.DateUpdated = this.DateInstalled;

            this._status = ModStatus.Normal;

            this.PreferenceIsIgnored = false;
            this.InstalledFile = addonFile;
            // For an AddonGameInstance, an alternate file records true and a regular file leaves
            // the preference null, so GetPreferredAlternateFile falls back to the game instance.
            // Any other game instance stores the file's own flag.
            this._preferenceAlternateFile = gameInstance is AddonGameInstance ? addonFile.IsAlternate ? true : (bool?) null : addonFile.IsAlternate;

            this.ModSource = modSource;
            this.ModID = addonID;

            // Migrating and local entries skip the working-copy probe; if there is no mod folder,
            // the probe is not run and the flag stays false.
            if (!isMigrating && !this.IsLocal)
                this.IsWorkingCopy = this.ModFolderDir != null ? this.IsWorkingCopyPath(this.ModFolderDir.FullName) : false;

            // Either false (a module folder has a ".disabled" sibling) or null (undecided);
            // GetIsEnabled then falls back to the file name suffix.
            this.IsEnabled = this.CheckIfProjectDisabledByModules(addonFile);

            this.PrimaryAuthor = authorName;
            this.Name = name;
        }

        /// <summary>
        /// Local constructor
        /// </summary>
        public AddonInstance(ProjectFile addonFile,
            IGameInstance gameInstance,
            string thumbnailPath,
            IEnumerable<ModTags> tags,
            Guid instanceId,
            string modFolderPath,
            string name,
            string authorName,
            bool isEnabled,
            int categoryClassId = 0) :
            this(-1, addonFile, gameInstance, name, authorName, modSource: ProjectSourceType.Local)
        {
            // An empty Guid is ignored, so the InstanceID getter generates a fresh one on first
            // read.
            if (instanceId != Guid.Empty)
                this._instanceID = instanceId;

            this._modFolderPath = modFolderPath;

            this._thumbnailUrl = thumbnailPath;
            // Overrides the value the chained constructor derived from module folders. That value
            // was computed before _modFolderPath was set, so for a local mod it was null.
            this.IsEnabled = isEnabled;
            this._categoryClassId = categoryClassId;

            this.Tags = tags;
        }

        private string _id;

        /// <summary>
        /// Built once from InstanceID and ModID and cached; SetInstanceID clears the cache so the
        /// next read rebuilds it.
        /// </summary>
        public string ID
        {
            get
            {
                if (string.IsNullOrEmpty(this._id))
                    this._id = this.CreateFriendlyID();

                return this._id;
            }
            
        }

        public int ModID { get; private set; }

        private Guid _instanceID;
        
        /// <summary>
        /// Generated lazily: reading it on an instance that never had an id assigns a new random
        /// Guid, which then stays fixed.
        /// </summary>
        public Guid InstanceID
        {
            get
            {
                if (this._instanceID == Guid.Empty)
                    this._instanceID = Guid.NewGuid();

                return this._instanceID;
            }
            private set { this._instanceID = value; }
        }

        public int ParentAddonID => this.ModID;
        public ProjectSourceType ModSource { get; private set; }

        private InstallToken _installToken;

        public InstallToken InstallToken
        {
            get
            {
                return this._installToken;
            }
            set
            {
                if (this._installToken != value)
                    this._installToken = value;
            }
        }
    
        public ProjectFile InstalledFile { get; private set; }
        public DateTime DateUpdated { get; set; }

        private ModStatus _status;

        /// <summary>
        /// Derived flags win over the stored value: a working copy always reports WorkingCopy, then
        /// an ignored mod reports Ignored, and only otherwise is _status returned.
        /// </summary>
        public ModStatus Status
        {
            get
            {
                if (this.IsWorkingCopy)
                    return ModStatus.WorkingCopy;

                if (this.Ignored)
                    return ModStatus.Ignored;

                return this._status;
            }
            private set { this._status = value; }
        }

        /// <summary>
        /// Returns false and raises nothing when the value is unchanged. Because of this,
        /// RefreshStatus can call back into SetStatus without looping.
        /// </summary>
        public bool SetStatus(ModStatus value, bool skipAddonInstancesChangedEvent = false)
        {
            if (this._status == value)
                return false;

            this._status = value;

            // Setting RecentlyUpdated immediately re-evaluates the status. If an update is
            // available, the mod ends up OutOfDate instead; for example,
            // SetStatus(RecentlyUpdated) with HasUpdate true leaves the status as OutOfDate.
            if (value == ModStatus.RecentlyUpdated)
                this.RefreshStatus(true);

            // Only one Refreshed event is raised for the outer call; the nested RefreshStatus
            // above runs with events suppressed.
            if (!skipAddonInstancesChangedEvent)
                this.NotifyChanged(InstalledModChangedReason.Refreshed);

            return true;
        }

        private bool? _preferenceAutoInstallUpdates;
        
        public bool? PreferenceAutoInstallUpdates
        {
            get { return this._preferenceAutoInstallUpdates; }
            private set { this._preferenceAutoInstallUpdates = value; }
        }

        private bool? _preferenceAlternateFile;
        
        public bool? PreferenceAlternateFile
        {
            get { return this._preferenceAlternateFile; }
            private set { this._preferenceAlternateFile = value; }
        }

        public bool PreferenceIsIgnored { get; private set; }
        public bool IsModified { get; private set; }
        public bool IsWorkingCopy { get; private set; }
        public bool IsFuzzyMatch { get; private set; }

        /// <summary>
        /// Reads _status directly, so a working copy that was marked ignored still reports true
        /// here, even though Status returns WorkingCopy.
        /// </summary>
        public bool Ignored
        {
            get { return this._status == ModStatus.Ignored; }
            set
            {
                if (value)
                    this.SetStatus(ModStatus.Ignored);
                else
                    this.SetStatus(ModStatus.Normal);


                // Runs with events enabled; RefreshStatus returns early once the status is
                // Ignored.
                this.RefreshStatus(false);
            }
        }

        public string ManifestName { get; set; }

        #region Properties From ProjectFile Instance

        private string _fileNameOnDisk;

        public string FileNameOnDisk
        {
            // An explicit on-disk name, set when the file is renamed with a ".disabled" suffix,
            // wins over the installed file's own name. Setting it to null restores the fallback.
            get { return this._fileNameOnDisk ?? this.InstalledFile?.FileNameOnDisk; }
            set { this._fileNameOnDisk = value; }
        }

        #endregion

        #region Properties From Project Instance

        private string _primaryAuthorName;
        public string PrimaryAuthor
        {
            // Each of these project-backed getters re-reads Mod, which queries the project
            // repository on every access. The stored field is used only when that lookup yields
            // null.
            get { return this.Mod?.PrimaryAuthorName ?? this._primaryAuthorName; }
            private set { this._primaryAuthorName = value; }
        }

        private string _websiteUrl;
        public string WebSiteURL
        {
            get { return this.Mod?.WebsiteUrl ?? this._websiteUrl; }
            private set { this._websiteUrl = value; }
        }

        private string _issuesUrl;
        public string IssuesURL
        {
            get { return this.Mod?.IssuesUrl ?? this._issuesUrl; }
            private set { this._issuesUrl = value; }
        }

        private string _wikiUrl;
        public string WikiURL
        {
            get { return this.Mod?.WikiUrl ?? this._wikiUrl; }
            private set { this._wikiUrl = value; }
        }

        private string _name;
        public string Name
        {
            get { return this.Mod?.Name ?? this._name; }
            private set { this._name = value; }
        }

        private CategorySection _categorySection;
        public CategorySection CategorySection
        {
            get { return this.Mod?.CategorySection ?? this._categorySection; }
            internal set { this._categorySection = value; }
        }

        private IEnumerable<int> _categoryIds;
        public IEnumerable<int> CategoryIds
        {
            // Projects the project's category list to ids; the stored ids are used only when Mod
            // itself is null.
            get { return this.Mod?.Categories.Select(modCategory => modCategory.CategoryId) ?? this._categoryIds; }
            private set { this._categoryIds = value; }
        }

        private int _gameId;
        public int GameID
        {
            // The live game instance's type id wins; the stored value is only used when no game
            // instance can be resolved.
            get { return this._gameInstance?.GameTypeID ?? this._gameId; }
            private set { this._gameId = value; }
        }

        private int _categoryClassId;
        public int CategoryClassID
        {
            get
            {
                // A missing section or a section whose GameCategoryId is 0 falls back to the
                // stored class id, for example the one passed to the local constructor.
                return this.CategorySection == null || this.CategorySection.GameCategoryId == 0 ? 
                    this._categoryClassId : 
                    this.CategorySection.GameCategoryId;
            }
            private set { this._categoryClassId = value; }
        }

        private bool _allowModDistribution;
        public bool AllowModDistribution
        {
            // The value-type project fields here and below fall back to the stored field only when
            // Mod is null.
            get { return this.Mod?.AllowModDistribution ?? this._allowModDistribution; }
            private set { this._allowModDistribution = value; }
        }

        private ExportDisabledReason _exportDisabledReason;
        public ExportDisabledReason ExportDisabledReason
        {
            get { return this.Mod?.ExportDisabledReason ?? this._exportDisabledReason; }
            set { this._exportDisabledReason = value; }
        }

        #endregion

        private IGameInstance _gameInstance;
        /// <summary>
        /// Resolved lazily from the repository by GameInstanceID and cached once found. A failed
        /// lookup returns null and is retried on the next read.
        /// </summary>
        public IGameInstance GameInstance
        {
            get
            {
                if (this._gameInstance != null)
                    return this._gameInstance;

                IGameInstance gameInstance;
                if (BadServiceLocator.Instance.GameInstanceRepository.TryGet(this.GameInstanceID, out gameInstance))
                {
                    this._gameInstance = gameInstance;
                    return this._gameInstance;
                }

                return null;
            }

            set
            {
                this._gameInstance = value;
                // The setter reads value.Guid, so it cannot be given null.
                this.GameInstanceID = value.Guid;
            }
        }

        public Guid GameInstanceID { get; private set; }

        private IEnumerable<ProjectAuthor> _authors;
        public IEnumerable<ProjectAuthor> Authors
        {
            get { return this.Mod?.Authors ?? this._authors; }
            private set { this._authors = value; }
        }

        private int _primaryCategoryId;
        public int PrimaryCategoryId
        {
            get { return this.Mod?.PrimaryCategoryId ?? this._primaryCategoryId; }
            private set { this._primaryCategoryId = value; }
        }

        private GameSectionPackageMapPackageType _packageType;
        public GameSectionPackageMapPackageType PackageType
        {
            get { return this.Mod?.PackageType ?? this._packageType; }
            private set { this._packageType = value; }
        }

        private string _groupId;
        public string GroupId
        {
            get { return this._groupId; }
            private set { this._groupId = value; }
        }

        private string _thumbnailUrl;
        /// <summary>
        /// Order of preference: the project's default attachment, then its first attachment, then
        /// the stored path. Each attachment uses its thumbnail URL when set and its full URL
        /// otherwise.
        /// </summary>
        public string ThumbnailUrl
        {
            get
            {
                if (this.Mod?.DefaultAttachment != null)
                    return string.IsNullOrEmpty(this.Mod.DefaultAttachment.ThumbnailUrl) ? this.Mod.DefaultAttachment.Url : this.Mod.DefaultAttachment.ThumbnailUrl;

                if (this.Mod?.Attachments != null && this.Mod.Attachments.Any())
                    return string.IsNullOrEmpty(this.Mod.Attachments.First().ThumbnailUrl) ? this.Mod.Attachments.First().Url : this.Mod.Attachments.First().ThumbnailUrl;

                if (this._thumbnailUrl != null)
                    return this._thumbnailUrl;

                return null;
            }
            private set { this._thumbnailUrl = value; }
        }

        public IEnumerable<ModTags> Tags { get; set; }
        public ModCategory Category { get; set; }
        public bool IsInstalling => this.InstallToken != null && this.InstallToken.IsActive;

        /// <summary>
        /// IsEnabled != false lets an undecided (null) enabled state count as enabled.
        /// </summary>
        public bool IncludeInUpdateAll => this.HasUpdate && this.HasFile &&
                                          this.IsEnabled != false && !this.IsLocked &&
                                          !this.Ignored && !this.IsInstalling && !this.IsWorkingCopy && !this.IsFuzzyMatch && !this.IsFileEarlyAccess;

        public bool HasUpdate
        {
            get
            {
                // Working copies, entries with no installed file, fuzzy matches and ignored
                // entries never report an update. A file id of 0 is treated as having nothing to
                // compare.
                if (this.IsWorkingCopy || this.IsInstalled == false || this.IsFuzzyMatch || this.PreferenceIsIgnored)
                    return false;

                if (this.InstalledFile.Id == 0)
                    return false;

                // Fetches the latest file lazily. An identical id means no update. Otherwise the
                // mod has an update when the installed file does not support the game version,
                // when the latest file is newer, or when the alternate flags differ and the latest
                // file's flag equals PreferenceAlternateFile. A null preference never matches.
                var latest = this.GetLatestFileVersion();
                if (latest == null)
                    return false;
                //don't show update button when it is the exact same file
                if (this.InstalledFile.Id == latest.Id)
                    return false;

                // For this game id, any latest file with a different id counts as an update,
                // without the version checks below.
                if (this.GameID == 432)
                    return true;

                //is not supported by the game version
                if (this.GameInstance?.GameVersionTypeId != null && !this.InstalledFile.SupportsGameVersionTypeId(this.GameInstance.GameVersionTypeId.Value))
                    return true;

                //is newer version
                if (latest.NewerThan(this.InstalledFile))
                    return true;

                //is alternate file
                if (this.InstalledFile.IsAlternate != latest.IsAlternate && latest.IsAlternate == this.PreferenceAlternateFile == true)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Needs both a latest file and a non-empty download URL; GetLatestFileVersion is called
        /// twice but returns the cached file after the first fetch.
        /// </summary>
        public bool HasFile => this.GetLatestFileVersion() != null && !string.IsNullOrEmpty(this.GetLatestFileVersion().DownloadUrl);
        public bool? IsEnabled { get; private set; }
        public bool IsLocked { get; private set; }

        /// <summary>
        /// With no explicit enabled flag, the on-disk name decides: "x.zip.disabled" gives false
        /// and "x.zip" gives true, and so does a null name.
        /// </summary>
        public bool GetIsEnabled()
        {
            return !this.IsEnabled.HasValue  ?
                (this.FileNameOnDisk?.EndsWith(".disabled") != true) : this.IsEnabled.Value;
        }

        public void SetIsEnabled(bool isEnable)
        {
            this.IsEnabled = isEnable;
        }

        public bool GetIsLocked()
        {
            return this.IsLocked;
        }

        /// <summary>
        /// Raises LockedStateChanged only on an actual change.
        /// </summary>
        public void SetIsLocked(bool isLocked)
        {
            if (this.IsLocked == isLocked) return;
            this.IsLocked = isLocked;
            this.NotifyChanged(InstalledModChangedReason.LockedStateChanged);
        }

        /// <summary>
        /// Copies certain AddonInstance properties that are needed to be preserved to a new AddonInstance
        /// </summary>
        /// <param name="previous"></param>
        internal void RestoreLocalState(AddonInstance previous)
        {
            // Copies only the install and update dates and the lock flag; every other property of
            // the new instance is left unchanged.
            this.DateInstalled = previous.DateInstalled;
            this.DateUpdated = previous.DateUpdated;
            this.IsLocked = previous.GetIsLocked();
        }

        /// <summary>
        /// Keeps the InstalledFile up to date with the contents in its mod folder
        /// </summary>
        public void SyncLocalInstalledFile()
        {
            // Applies only to local mods whose folder and on-disk name are known; otherwise the
            // installed file is left unchanged.
            string installedFilePath = this.InstalledFilePath;
            if (!this.IsLocal || installedFilePath == null) return;
            // The new file record keeps the old name, length, fingerprint and on-disk name. Its
            // single module points at the full installed file path.
            long fingerprint = this.InstalledFile.PackageFingerprint;
            this.InstalledFile = ProjectFile.CreateLocalModFile(this.InstalledFile.FileName, 
                this.InstalledFile.FileLength,  new List<ModFileModule> { new ModFileModule(installedFilePath, fingerprint, false) }, 
                fingerprint, this.FileNameOnDisk);
        }

        /// <summary>
        /// True only when a latest file exists and is flagged as early access; a null latest file
        /// counts as false.
        /// </summary>
        public bool IsFileEarlyAccess
        {
            get { return this.GetLatestFileVersion()?.IsEarlyAccessContent == true; }
        }

        private ProjectFileReleaseType? _preferenceReleaseType;
        public ProjectFileReleaseType? PreferenceReleaseType
        {
            get { return this._preferenceReleaseType; }
            private set
            {
                // None is stored as null, meaning no per-mod preference, so
                // GetPreferredReleaseType falls through to the other rules.
                if (value != null && value == ProjectFileReleaseType.None)
                {
                    this._preferenceReleaseType = null;
                    return;
                }

                this._preferenceReleaseType = value;
            }
        }

        /// <summary>
        /// Returns null when the installed file, its modules or the mod folder is missing.
        /// Otherwise it returns module folders joined to the mod folder, ordered by folder name,
        /// and evaluated lazily on each enumeration.
        /// </summary>
        public IEnumerable<string> InstalledModulePaths
        {
            get
            {
                if (this.InstalledFile == null || this.InstalledFile.Modules == null || this.ModFolderDir == null)
                    return null;

                var rootAddonsPath = this.ModFolderDir.ToString();
                return this.InstalledFile.Modules.OrderBy(n => n.Foldername).Select(n =>
                {
                   return Path.Combine(rootAddonsPath, n.Foldername);
                });
            }
        }

        public string InstalledFileName
        {
            get
            {
                // A working copy shows a fixed label instead of a file name; no installed file
                // gives an empty string.
                if (this.IsWorkingCopy)
                    return "Development Version";
                
                if (this.InstalledFile == null)
                    return string.Empty;

                return this.InstalledFile.FileName;
            }
        }

        public string InstalledFileNameOnDisk
        {
            get
            {
                if (this.IsWorkingCopy)
                    return "Development Version";

                if (this.InstalledFile == null)
                    return string.Empty;

                return this.FileNameOnDisk;
            }
        }

        public ProjectFileReleaseType InstalledFileReleaseType
        {
            // Defaults to Release when nothing is installed, which matters to
            // GetPreferredReleaseType's comparisons.
            get { return this.InstalledFile == null ? ProjectFileReleaseType.Release : this.InstalledFile.ReleaseType; }
        }

        public ProjectFile CurrentFile
        {
            // Before installation this shows the latest available file, and after installation the
            // installed one.
            get { return this.IsInstalled == false ? this.GetLatestFileVersion() : this.InstalledFile; }
        }

        private ProjectFile _latestFile;
        public ProjectFile LatestFile
        {
            get { return this._latestFile; }
            private set { this._latestFile = value; }
        }

        private string _modFolderPath;
        public string ModFolderPath
        {
            get
            {
                // A local mod's folder is the stored path. For other mods, the folder is asked
                // from the game instance for the project's category section and cached in the same
                // field.
                if (this.IsLocal && this.GameInstance != null)
                    return this._modFolderPath;

                try
                {
                    if (this.CategorySection != null)
                    {
                        var modFolderPath = this.GameInstance?.GetAddonInstallPath(this.CategorySection);
                        if (modFolderPath != null)
                            this._modFolderPath = modFolderPath.FullName;
                    }
                }
                catch (Exception ex)
                {
                    // A failed lookup is logged and the last cached path, possibly null, is
                    // returned instead of throwing.
                    Logger.Error(ex, "Unable to get full mod folder path");
                }


                return this._modFolderPath;
            }
            private set { this._modFolderPath = value; }
        }

        public DirectoryInfo ModFolderDir
        {
            get
            {
                var folderPath = this.ModFolderPath;

                // Null or empty paths give null, and callers treat that as having no mod folder.
                return string.IsNullOrEmpty(folderPath) ? null : new DirectoryInfo(folderPath);
            }
        }

        private string[] _filePaths;

        public string[] FilePaths
        {
            // Never returns null; an instance with no recorded paths yields an empty array.
            get { return this._filePaths ?? new string[0]; }
            private set { this._filePaths = value; }
        }

        public bool SupportsBrowseFolder
        {
            get
            {
                // Local mods can always be browsed; others need a real project and a section whose
                // package type is Folder or Cmod2.
                if (this.IsLocal) return true;
                if (this.Mod == Project.Empty) return false;
                if (this.CategorySection == null) return false;
                if (this.CategorySection.PackageType != GameSectionPackageMapPackageType.Folder &&
                    this.CategorySection.PackageType != GameSectionPackageMapPackageType.Cmod2) return false;
                return true;
            }
        }

        public bool IsInstalled => this.InstalledFile != null;

        public InstallSource InstallSource { get; set; }

        public bool IsLocal => this.ModSource == ProjectSourceType.Local;

        internal Project Mod
        {
            get
            {
                // Not cached: local mods and mods without a game instance get a new empty project
                // each time. Every other call goes to the project repository by ModID.
                return this.GameInstance == null || this.IsLocal
                    ? Project.CreateEmpty()
                    : BadServiceLocator.Instance.ProjectRepository.GetProjectById(this.ParentAddonID, false, false);
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        public ProjectFile GetModLatestFile()
        {
            // Local mods have no remote latest file; others ask the update service, which applies
            // this instance's preferences.
            return this.IsLocal ? null : BadServiceLocator.Instance.ModUpdateService.GetLatestModFile(this.GameInstance, this, false);
        }

        public ProjectFile GetLatestFileVersion()
        {
            try
            {
                // Only a null cached value triggers a fetch, so a mod with no latest file is
                // fetched again on every call. Any failure is logged and reported as null.
                if (this.LatestFile == null)
                    this.SetLatestFile();

                return this.LatestFile;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error fetching latest file");
                return null;
            }
        }

        /// <summary>
        /// Compares the module fingerprints of two files to see if they are different releases of the same project.
        /// </summary>
        public bool IsFileDifferent(ProjectFile file)
        {
            // With at least one null, the files differ unless both are null.
            if (this.InstalledFile == null || file == null)
                return this.InstalledFile != file;

            if (this.InstalledFile.Id != file.Id)
                return true;
            // Fingerprints are compared as sets after the module counts match. For example, {1, 2}
            // against {1, 3} leaves {2, 3} and counts as different. Duplicates collapse, so {1, 1,
            // 2} against {1, 2, 2} counts as the same.
            if (this.InstalledFile.Modules == null)
                return true;
            if (file.Modules == null || this.InstalledFile.Modules.Count != file.Modules.Count)
                return true;

            var firstFingerprint = new HashSet<long>(this.InstalledFile.Modules.Select(p => p.Fingerprint));
            firstFingerprint.SymmetricExceptWith(file.Modules.Select(p => p.Fingerprint));

            if (firstFingerprint.Count > 0)
                return true;

            return false;
        }

        public void SetLatestFile(ProjectFile value)
        {
            // A null value, or no cached file, always replaces and notifies. A non-null file with
            // the same FileDate as the cached one is ignored, even if it is a different file.
            if (value == null || this._latestFile == null || this._latestFile.FileDate != value.FileDate)
            {
                this._latestFile = value;
                this.NotifyChanged(InstalledModChangedReason.UpdateLatestFile);
            }
        }

        public void OnLatestFileFound(ProjectFile result)
        {
            // Unlike SetLatestFile, this always stores the result. A null result clears the cache
            // silently, without a status refresh or event.
            var isNewResult = this._latestFile != result;

            this._latestFile = result;

            if (result == null)
                return;

            // Re-evaluates status with events suppressed; a single UpdateLatestFile event follows
            // only if the cached file changed.
            this.RefreshStatus(true);

            if (isNewResult)
                this.NotifyChanged(InstalledModChangedReason.UpdateLatestFile);
        }

        public bool SetPreferenceReleaseType(ProjectFileReleaseType releaseType, bool autoUpdate)
        {
            // Compares against the stored field, in which None is kept as null.
            if (this._preferenceReleaseType == releaseType)
                return false;

            this.PreferenceReleaseType = releaseType;
            this.NotifyChanged(InstalledModChangedReason.UpdatePreferenceReleaseType);

            // Refetches the latest file so it reflects the new release-type preference before any
            // automatic update runs.
            this.SetLatestFile();

            if (autoUpdate)
                this.AutoUpdateIfRequired();

            return true;
        }

        public void SetGroupId(string groupId)
        {
            this._groupId = groupId;
            this.NotifyChanged(InstalledModChangedReason.GroupIdChanged);
        }
        
        public void SetIsFuzzyMatch(bool isFuzzyMatch)
        {
            if (this.IsFuzzyMatch == isFuzzyMatch)
                return;

            this.IsFuzzyMatch = isFuzzyMatch;
            this.NotifyChanged(InstalledModChangedReason.UpdateIsFuzzyMatch);
        }

        public void SetIsWorkingCopy(bool isWorkingCopy)
        {
            if (this.IsWorkingCopy == isWorkingCopy)
                return;

            this.IsWorkingCopy = isWorkingCopy;
            this.NotifyChanged(InstalledModChangedReason.UpdateIsWorkingCopy);
        }

        public void RefreshIsWorkingCopy()
        {
            var path = this.ModFolderDir;

            if (path == null || this.InstalledFile?.Modules == null)
                return;

            this.SetIsWorkingCopy(this.IsWorkingCopyPath(path.FullName));
        }

        public void SetIsModified(bool isModified)
        {
            if (this.IsModified == isModified)
                return;

            this.IsModified = isModified;
            this.NotifyChanged(InstalledModChangedReason.UpdateIsModified);
        }

        public bool SetPreferenceIsIgnored(bool preferenceIsIgnored, bool autoUpdate)
        {
            if (this.PreferenceIsIgnored == preferenceIsIgnored)
                return false;

            this.PreferenceIsIgnored = preferenceIsIgnored;
            // Also flips the status through the Ignored setter, which raises a Refreshed event and
            // re-runs RefreshStatus.
            this.Ignored = preferenceIsIgnored;

            if (autoUpdate)
                this.AutoUpdateIfRequired();

            return true;
        }

        public void SetPreferenceAlternateFile(bool preferenceAlternateFile)
        {
            if (this._preferenceAlternateFile == preferenceAlternateFile)
                return;

            this.PreferenceAlternateFile = preferenceAlternateFile;
            // Fetches directly from the update service so the new alternate-file preference is
            // applied, then refreshes status silently before the single change event.
            this.SetLatestFile(this.GetModLatestFile());

            this.RefreshStatus(true);
            this.NotifyChanged(InstalledModChangedReason.UpdatePreferenceAlternateFile);
        }

        public bool SetPreferenceAutoInstallUpdates(bool? preferenceAutoInstallUpdates, bool autoUpdate)
        {
            if (this._preferenceAutoInstallUpdates == preferenceAutoInstallUpdates)
                return false;

            this.PreferenceAutoInstallUpdates = preferenceAutoInstallUpdates;
            this.NotifyChanged(InstalledModChangedReason.UpdatePreferenceAutoInstallUpdates);

            if (autoUpdate)
                this.AutoUpdateIfRequired();

            return true;
        }

        public void SetInstallFile(ProjectFile addonFile)
        {
            // Clears the modified, working-copy and fuzzy flags, and any invalid-fingerprint marks
            // on the old modules, without raising change events.
            if (this.IsModified && InstalledFile != null)
                this.IsModified = false;

            if (this.IsWorkingCopy) {
                this.IsWorkingCopy = this.IsWorkingCopyPath("");
            }

            if (this.IsFuzzyMatch)
                this.IsFuzzyMatch = false;

            this.InstalledFile?.Modules?.ForEach(module => module.InvalidFingerprint = false);

            // The record and its on-disk name are swapped only when the new file differs by id or
            // module fingerprints. Clearing FileNameOnDisk makes it fall back to the new file's
            // name.
            if (this.IsFileDifferent(addonFile))
            {
                this.FileNameOnDisk = null;
                this.InstalledFile = addonFile;
            }
        }

        public void SetFilePaths(IEnumerable<string> filePaths)
        {
            // Each path is trimmed and normalized before storing, so later existence checks and
            // deletions use the normalized form.
            this.FilePaths = filePaths.Select(filePath => filePath.TrimAndNormalizePath()).ToArray();
            this.NotifyChanged(InstalledModChangedReason.FilePathsChanged);
        }

        public void DeleteFiles()
        {
            try
            {
                // The stored thumbnail field is treated as a local file path and deleted when such
                // a file exists.
                if (!string.IsNullOrEmpty(this._thumbnailUrl) && File.Exists(this._thumbnailUrl))
                {
                    Logger.Debug("Deleting mod " + this.ID + " thumbnail image from " + this._thumbnailUrl);
                    PathEx.RemoveReadOnlyAttributeFromPath(this._thumbnailUrl);
                    File.Delete(this._thumbnailUrl);
                }

                // Files are listed before any folder is removed, because a recursive folder delete
                // can take nested files with it. DeleteFileIfExists then handles those already
                // gone.
                var filePaths = this.FilePaths.Where(File.Exists).ToList();

                // Longer paths first, so nested folders go before their parents. The recheck skips
                // folders already removed along with a parent.
                foreach (var folderPath in this.FilePaths.Where(Directory.Exists)
                    .OrderByDescending(f => f.Length)
                    .ToList())
                {
                    PathEx.RemoveReadOnlyAttributeFromPath(folderPath);

                    if (Directory.Exists(folderPath))
                        Directory.Delete(folderPath, true);
                }

                foreach (var filePath in filePaths)
                {
                    PathEx.RemoveReadOnlyAttributeFromPath(filePath);
                    FileEx.DeleteFileIfExists(filePath);
                }

                // Local mods and entries with no installed file stop after the recorded paths; the
                // package-type cleanup below needs an installed file and mod folder.
                if (this.IsLocal)
                {
                    return;
                }

                if (this.InstalledFile == null)
                {
                    return;
                }

                var packageType = this.PackageType;
                // Folder and ModPack packages remove their module folders here. Every type except
                // Cmod2 also removes the single file named by InstalledFileNameOnDisk below.
                if (packageType == GameSectionPackageMapPackageType.Folder ||
                    packageType == GameSectionPackageMapPackageType.ModPack)
                {
                    this.DeleteModules(true, true);
                }

                if (packageType == GameSectionPackageMapPackageType.Cmod2)
                {
                    this.DeleteCmod2Files();
                }
                else
                {
                    // Deletes the file named by InstalledFileNameOnDisk in the mod folder; for a
                    // working copy that is the fixed label, not a real file name.
                    string path = Path.Combine(this.ModFolderDir.FullName, this.InstalledFileNameOnDisk);
                    PathEx.RemoveReadOnlyAttributeFromPath(path);
                    FileEx.DeleteFileIfExists(path);
                }
            }
            catch (Exception e)
            {
                // Logged and rethrown, so callers see the first failure and later steps are
                // skipped.
                Logger.Error(e);
                throw;
            }
        }

        public void RefreshStatus(bool skipAddonInstancesChangedEvent = false)
        {
            // An ignored mod keeps its status. A working copy reports WorkingCopy here, never has
            // an update, and can still move between the date-based states.
            if (this.Status != ModStatus.Ignored)
            {
                // Checked in order: an available update wins, a stale OutOfDate falls back to
                // Normal, and RecentlyUpdated expires after one day. For example, an update made
                // two hours ago with no newer file gives RecentlyUpdated.
                if (this.HasUpdate)
                {
                    this.SetStatus(ModStatus.OutOfDate, skipAddonInstancesChangedEvent);
                    return;
                }
                else if (this.Status == ModStatus.OutOfDate && !this.HasUpdate)
                {
                    this.SetStatus(ModStatus.Normal, skipAddonInstancesChangedEvent);
                    return;
                }
                else if (this.Status == ModStatus.RecentlyUpdated)
                {
                    if (this.DateUpdated < DateTime.UtcNow.AddDays(-1))
                    {
                        this.SetStatus(ModStatus.Normal, skipAddonInstancesChangedEvent);
                        return;
                    }
                }

                // Also reached when the status is RecentlyUpdated and still within the day;
                // SetStatus then sees no change and does nothing.
                if (this.DateUpdated > DateTime.UtcNow.AddDays(-1))
                {
                    this.SetStatus(ModStatus.RecentlyUpdated, skipAddonInstancesChangedEvent);
                }
            }
        }

        #region Commands

        public bool Uninstall(bool suppressTransaction, bool uninstallRequiredDependencies = true, bool deleteSavedVariables = false, bool shouldReport = true)
        {
            // Removal is delegated to the game instance by this entry's friendly ID; the flags are
            // passed through unchanged.
            return this.GameInstance.UninstallAddon(ID, suppressTransaction, uninstallRequiredDependencies, deleteSavedVariables, shouldReport);
        }

        public void Update(ProjectFile file, bool suppressTransaction = false)
        {
            GameInstance.UpdateAddOn(this.ModID, file, suppressTransaction);
        }

        #endregion

        public ProjectFileReleaseType GetPreferredReleaseType()
        {
            // Nothing installed: use the game's preference. An explicit per-mod preference wins
            // next. Otherwise the game's preference applies if the installed file's type is
            // ordered at or below it, and the installed type applies if it is ordered above.
            if (!this.IsInstalled)
                return this.GameInstance.PreferenceReleaseType;

            if (this.PreferenceReleaseType.HasValue)
                return this._preferenceReleaseType.Value;

            if (this.InstalledFileReleaseType <= this.GameInstance.PreferenceReleaseType)
                return this.GameInstance.PreferenceReleaseType;

            return this.InstalledFileReleaseType;
        }

        public bool? GetPreferredAutoInstallUpdates()
        {
            // A per-mod value overrides the game instance's; the result can still be null when
            // neither is set.
            return this.PreferenceAutoInstallUpdates != null ? this.PreferenceAutoInstallUpdates : this.GameInstance.PreferenceAutoInstallUpdates;
        }

        public bool GetPreferredAlternateFile()
        {
            return this.PreferenceAlternateFile != null ? this.PreferenceAlternateFile.Value : this.GameInstance.PreferenceAlternateFile;
        }

        public string InstalledFilePath
        {
            get
            {
                // Null when any of the installed file, mod folder or on-disk name is missing.
                if (this.InstalledFile == null)
                    return null;
                if (this.ModFolderDir == null || this.FileNameOnDisk == null)
                    return null;

                return System.IO.Path.Combine(this.ModFolderDir.FullName, this.FileNameOnDisk);
            }
        }

        public bool IsValidInstall()
        {
            try
            {
                // A local mod is valid when a module exists under its folder or the installed file
                // path exists. File.Exists returns false for a null path.
                if (this.IsLocal)
                {
                    if (this.ModFolderDir != null)
                    {
                        if (this.InstalledFile.Modules.Any(module => module.FileExistsOnDisk(this.ModFolderDir.FullName)) ||
                            System.IO.File.Exists(this.InstalledFilePath))
                        {
                            return true;
                        }
                    }

                    return false;
                }

                // Compared by reference with the shared empty project.
                if (this.Mod == Project.Empty)
                {
                    //This happens when we have a local entry but no mod
                    return true;
                }

                switch (this.PackageType)
                {
                    case GameSectionPackageMapPackageType.Folder:
                    {
                        if (this.InstalledFile.Modules == null || this.InstalledFile.Modules.Count == 0)
                        {
                            Logger.Error("Found addon with no module data!", new { this.ModID });
                            return false;
                        }

                        if (this.ModFolderDir == null)
                        {
                            Logger.Error("Found addon with no directory!", new { this.ModID });
                            return false;
                        }

                        var rootAddonPath = this.ModFolderDir.FullName;
                        // Flags each missing module folder as an invalid fingerprint, but still
                        // returns true, so the entry is kept as installed.
                        this.InstalledFile.Modules.ForEach(module => module.InvalidFingerprint = !module.PathExistsOnDisk(rootAddonPath));
                        this.InstalledFile.Modules.Any(module => module.PathExistsOnDisk(rootAddonPath));
                        return true;
                    }
                    case GameSectionPackageMapPackageType.ModPack:
                    {
                        if (this.ModFolderDir == null)
                        {
                            Logger.Error("Found addon with no directory!", new { this.ModID });
                            return false;
                        }
                        return true;
                    }
                    case GameSectionPackageMapPackageType.Mod:
                    {
                        // Single-file packages are valid only when the on-disk file is present.
                        // Package types not listed in this switch are always accepted.
                        return System.IO.File.Exists(Path.Combine(this.ModFolderDir.FullName,  this.InstalledFileNameOnDisk));
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Unable to verify addon is a valid install!");
            }

            // Reached only when an exception was caught and logged; any failure during the checks
            // makes the install invalid.
            return false;
        }

        public bool IsWorkingCopyPath(string rootPath)
        {
            if (this.IsLocal)
                return false;

            // Local mods never count as working copies; otherwise one module reporting a working
            // copy under rootPath is enough.
            return this.InstalledFile.Modules.Any(module => { return module.IsWorkingCopy(rootPath); });
        }

        public bool DeleteSavedVariables()
        {
            var gameInstance = this.GameInstance;
            if (gameInstance == null)
                return false;

            var game = gameInstance.Game;
            if (this.InstalledFile == null || this.InstalledFile.Modules == null)
                return false;

            // Each module clears its saved variables under the game's install path. The first
            // failure is logged and rethrown, leaving later modules untouched.
            foreach (var module in this.InstalledFile.Modules)
            {
                try
                {
                    module.DeleteSavedVariables(game, gameInstance.InstallPath);
                }
                catch (Exception)
                {
                    Logger.Error("CInstalledAddonExtension - DeleteSavedVariables Exception!");
                    throw;
                }
            }

            return true;
        }

        public void SetInstanceID(Guid id)
        {
            this.InstanceID = id;
            // Clearing the cached friendly ID makes ID rebuild it from the new instance id.
            this._id = null;
        }

        public bool IsFileExists(string filePath)
        {
            if (this.InstalledModulePaths == null)
                return false;

            foreach (var modulePath in this.InstalledModulePaths)
            {
                // A match against any installed module folder counts; with no module paths
                // available, the answer is false.
                if (filePath.IsSamePath(modulePath))
                    return true;
            }
            
            return false;
        }

        #region Private Methods         

        private void DeleteModules(bool quickDelete, bool ignoreContents)
        {
            // A missing folder returns quietly. An existing folder without write access throws
            // UnauthorizedAccessException before any module is touched.
            var rootAddonPath = this.ModFolderDir.FullName;

            if (this.InstalledFile == null || this.InstalledFile.Modules == null)
                return;

            if (!Directory.Exists(rootAddonPath))
                return;

            if (!PathEx.HasWriteAccessToFolder(rootAddonPath))
                throw new UnauthorizedAccessException("Unable to access " + rootAddonPath);

            foreach (var module in this.InstalledFile.Modules)
            {
                module.Delete(rootAddonPath, quickDelete, ignoreContents);
            }
        }

        private void DeleteCmod2Files()
        {
            try
            {
                // Only the first module is used; its folder name, without a fixed leading folder
                // prefix, gives the manifest's relative path.
                var module = InstalledFile.Modules.FirstOrDefault();
                if (module == null)
                {
                    Logger.Error("No module found for addon, cannot determine manifest file");
                    return;
                }

                var manifestRelativePath = module.Foldername.Replace("DratavoMod/", "");
                // The manifest is kept in the game's ModData folder, where the CMOD2 scanner reads it;
                // the files it lists are relative to the mod folder.
                var manifestPath = Path.Combine(InstallManagement.Cmod2.CmodUtils.GetModDataFolder(this.GameInstance.Game.Name), manifestRelativePath);
                if (!File.Exists(manifestPath))
                    return;

                var xdoc = XDocument.Load(manifestPath);
                if (xdoc.Root == null)
                    return;

                // Each File element with a RelativePath attribute names a file under the mod
                // folder. Elements without the attribute, and files already gone, are skipped.
                foreach (var file in xdoc.Root
                    .Descendants("{http://schemas.dratavo.com/cursemod/2.0}File")
                    .Select(child => new
                    {
                        element = child,
                        relativePath = child.Attribute("RelativePath")
                    })
                    .Where(a => a.relativePath != null).Select(a => new FileInfo(Path.Combine(this.ModFolderDir.ToString(), a.relativePath.Value))).Where(file => file.Exists))
                {
                    file.Delete();

                    var dir = file.Directory;
                    // Only the file's immediate folder is removed, and only once it is empty;
                    // higher empty folders stay.
                    if (dir != null && dir.Exists && dir.IsEmpty())
                        dir.Delete();
                }

                // The manifest is deleted last, after the files it lists.
                File.Delete(manifestPath);
            }
            catch (Exception ex)
            {
                // Unlike DeleteFiles, failures here are logged and swallowed, so the rest of the
                // uninstall continues.
                Logger.Error(ex);
            }
        }

        private void DeleteInstallScriptFiles()
        {
            var deleteDirs = new List<string>();
            // Files are deleted first and folders are put off until after. Directory.Delete is not
            // recursive, so only folders already empty by then are removed.
            foreach (var installedTarget in this.InstalledTargets)
            {
                try
                {
                    if (Directory.Exists(installedTarget))
                    {
                        deleteDirs.Add(installedTarget);
                        continue;
                    }

                    FileEx.DeleteFileIfExists(installedTarget);
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "Error deleting file: " + installedTarget);
                }
            }

            foreach (var dir in deleteDirs)
                try
                {
                    Directory.Delete(dir);
                }
                catch
                {
                    Logger.Warn("Cannot delete folder " + dir);
                }
            
            // The list is cleared even when some deletions failed.
            this.InstalledTargets.Clear();
        }

        private void SetLatestFile()
        {
            // Fetches from the update service and passes the result through OnLatestFileFound,
            // which caches it, refreshes status and notifies.
            this.OnLatestFileFound(this.GetModLatestFile());
        }

        private string CreateFriendlyID()
        {
            // A Guid is 16 bytes, so its Base64 form is 24 characters ending in padding. Dropping
            // the last two leaves 22, and with ModID 1234 the id is those 22 characters plus
            // "_1234".
            string inputString = System.Convert.ToBase64String(this.InstanceID.ToByteArray());
            string name = inputString.Substring(0, inputString.Length - 2);
            
            string md_id = this.IsLocal ? "local" : this.ModID.ToString();
            
            return name + "_" + md_id;
        }

        /// <summary>
        /// Validates that the on-disk '.disabled' state of the installed file matches FileNameOnDisk
        /// and corrects FileNameOnDisk when they differ.
        /// </summary>
        public void ValidateDisabledState()
        {
            if (FileNameOnDisk == null)
                return;

            // The path is built once from the original name, so the second check below still tests
            // the original path even after the first check appends the suffix.
            var filepath = System.IO.Path.Combine(this.ModFolderDir.FullName, FileNameOnDisk);

            // Example: the name is "a.jar", only "a.jar.disabled" exists, and no enabled flag is
            // set. The name becomes "a.jar.disabled" and an UpdateIsEnabled event is raised.
            if (!File.Exists(filepath) && GetIsEnabled() && File.Exists(filepath + ".disabled"))
            {
                FileNameOnDisk += ".disabled";
                NotifyChanged(InstalledModChangedReason.UpdateIsEnabled);
            }

            // Strips the suffix when the recorded name is disabled but only the plain file exists;
            // no change event is raised in this case.
            if (!File.Exists(filepath) && !GetIsEnabled() && File.Exists(filepath.Replace(".disabled", string.Empty)))
            {
                FileNameOnDisk = FileNameOnDisk.Replace(".disabled", string.Empty);
            }
        }

        /// <summary>
        /// Fire-and-forget: callers continue without waiting for subscribers to handle the event.
        /// </summary>
        private async void NotifyChanged(InstalledModChangedReason reason)
        {
            await BadServiceLocator.Instance.EventBusService.Publish(new ModInstanceChangedEvent(this, new[] { reason }));
        }

        public void AutoUpdateIfRequired()
        {
            // Runs only when the resolved preference is exactly true; null and false both skip.
            // The latest file is then installed through the game instance.
            if (this.GetPreferredAutoInstallUpdates() == true && this.HasUpdate)
            {
                var latestFileVersion = this.GetLatestFileVersion();
                this.Update(latestFileVersion, false);
            }
        }

        private bool? CheckIfProjectDisabledByModules(ProjectFile file)
        {
            if (this.ModFolderDir == null)
                return null;

            // One module folder with a ".disabled" sibling marks the whole project disabled;
            // otherwise the state stays undecided, never true.
            if (file.Modules.Any(module => File.Exists(Path.Combine(ModFolderDir.FullName, module.Foldername + ".disabled"))))
                return false;

            return null;
        }

        #endregion
    }
}
