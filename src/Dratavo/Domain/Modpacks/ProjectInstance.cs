/*
 * Represents one installed mod project. SetProject copies project metadata into backing fields,
 * and the instance also tracks the installed file, its on-disk name, and a status that
 * RefreshStatus derives from update availability and install age. Several getters fall back to the
 * attached Project when their stored value is empty. The install folder comes from the project's
 * CategorySection path, and file and module paths are joined onto it. IsFileDifferent compares
 * files by id, module count and module fingerprints, and SetInstallFile uses it to decide whether
 * to replace the installed file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Mods;
using Dratavo.Domain.Mods.Files;
using Dratavo.Logging;

namespace Dratavo.Domain.Modpacks
{
    public class ProjectInstance
    {
        public Guid InstanceID
        {
            get
            {
                // On first read a new random Guid is assigned if none was set, so the
                // parameterless constructor still yields a stable id. Setting Guid.Empty through
                // SetInstanceID makes the next read generate a fresh one.
                if (_instanceID == Guid.Empty)
                {
                    _instanceID = Guid.NewGuid();
                }
                return _instanceID;
            }
            private set
            {
                _instanceID = value;
            }
        }

        private Guid _instanceID;
        private ModStatus _status;
        private IEnumerable<int> _categoriesIds;
        public IEnumerable<int> CategoriesIds
        {
            get
            {
                return _categoriesIds;
            }
            private set
            {
                _categoriesIds = value;
            }
        }
        private ModFile _latestFile;
        private string _thumbnailUrl;
        private GameSectionPackageMapPackageType _packageType;
        private string _fileNameOnDisk;

        public int CategoryClassID
        {
            get
            {
                // Uses the project's CategorySection.GameCategoryId when the section exists and
                // the id is nonzero. With no project, no section, or id 0, the stored field is
                // returned instead.
                return Project?.CategorySection != null && Project.CategorySection.GameCategoryId != 0 ? Project.CategorySection.GameCategoryId : _categoryClassId;
            }
            private set
            {
                _categoryClassId = value;
            }
        }
        private int _categoryClassId;

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            private set
            {
                _name = value;
            }
        }

        private IEnumerable<ModAuthor> _authors;
        public IEnumerable<ModAuthor> Authors
        {
            get
            {
                return _authors;
            }
            private set
            {
                _authors = value;
            }
        }

        private string _primaryAuthor;
        public string PrimaryAuthor
        {
            get
            {
                return _primaryAuthor;
            }
            private set
            {
                _primaryAuthor = value;
            }
        }

        private int _primaryCategoryId;
        public int PrimaryCategoryId
        {
            get
            {
                return _primaryCategoryId;
            }
            private set
            {
                _primaryCategoryId = value;
            }
        }
        private string _websiteUrl;
        public string WebsiteUrl
        {
            get
            {
                return _websiteUrl;
            }
            private set
            {
                _websiteUrl = value;
            }
        }
        public string ThumbnailUrl
        {
            get
            {
                // Fallback chain: the stored thumbnail, then the project's default attachment
                // thumbnail, then the primary category's avatar URL. The result is null only when
                // all three are missing.
                return _thumbnailUrl ?? Project?.DefaultAttachment?.ThumbnailUrl ?? Project?.PrimaryCategory?.AvatarUrl;
            }
            private set
            {
                _thumbnailUrl = value;
            }
        }

        public bool IsModified { get; set; } = false;

        public bool IsWorkingCopy { get; set; } = false;

        public bool IsFuzzyMatch { get; set; } = false;

        public DateTime DateInstalled { get; private set; } = DateTime.UtcNow;

        public ModFile LatestFile
        {
            get
            {
                // A stored file wins. Otherwise it takes the project's latest file whose Id equals
                // ModID, else the first latest file, else null when there is no project.
                if (_latestFile != null)
                {
                    return _latestFile;
                }

                return Project?.LatestFiles.FirstOrDefault(p => p.Id == ModID)
                       ?? Project?.LatestFiles.FirstOrDefault();
            }
            private set
            {
                _latestFile = value;
            }
        }

        private int _projectId;
        public int ModID
        {
            get
            {
                return _projectId;
            }
            private set
            {
                _projectId = value;
            }
        }

        private int _gameId;
        public int GameID
        {
            get
            {
                return _gameId;
            }
            private set
            {
                _gameId = value;
            }
        }

        public bool Ignored
        {
            get
            {
                return _status == ModStatus.Ignored;
            }
            set
            {
                // True marks the instance Ignored. False forces Normal even from OutOfDate or
                // RecentlyUpdated, and RefreshStatus then recomputes the status. RefreshStatus
                // leaves Ignored untouched, so only this setter or SetStatus clears it.
                if (value)
                {
                    SetStatus(ModStatus.Ignored);
                }
                else
                {
                    SetStatus(ModStatus.Normal);
                }
                RefreshStatus();
            }
        }
        private bool _isEnabled;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            private set
            {
                _isEnabled = value;
            }
        }
        public DirectoryInfo FullPath
        {
            get
            {
                try
                {
                    // Returns null with no project, and also when GetInstallPath finds no
                    // CategorySection. Exceptions are logged and swallowed, so callers only ever
                    // see null.
                    if (Project != null)
                    {
                        return GetInstallPath();
                    }

                    return null;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Unable to get full mod folder path");
                    return null;
                }
            }
        }
        public DateTime DateUpdated { get; set; }
        public string FileNameOnDisk
        {
            // An explicitly set name takes precedence. After SetInstallFile clears it, the
            // installed file's own on-disk name is used.
            get => _fileNameOnDisk ?? InstalledFile?.FileNameOnDisk;
            set { _fileNameOnDisk = value; }
        }
        public ModFile InstalledFile { get; set; }

        public Mod Project { get; private set; }

        public List<string> InstalledTargets { get; private set; } = new List<string>();

        public ProjectInstance()
        {

        }

        public ProjectInstance(Mod project, ModFile projectFile)
        {
            // InstalledFile must be set before SetProject, because SetProject derives IsEnabled
            // from FileNameOnDisk, which falls back to the installed file's name.
            InstalledFile = projectFile;
            SetProject(project);
            DateUpdated = DateTime.UtcNow;
            _status = ModStatus.Normal;
        }

        public void SetProject(Mod mod)
        {
            // A null project throws. ModID, GameID, Name and the other cached values are assigned
            // only here.
            if (mod == null)
            {
                throw new ArgumentNullException(nameof(mod));
            }

            Project = mod;

            _name = Project.Name;
            _authors = Project.Authors;
            _primaryAuthor = Project.PrimaryAuthorName;
            _primaryCategoryId = Project.PrimaryCategoryId;
            _websiteUrl = Project.WebsiteUrl;
            // The stored thumbnail may become null, which lets ThumbnailUrl fall through to the
            // category avatar.
            _thumbnailUrl = Project.DefaultAttachment?.ThumbnailUrl;
            _projectId = Project.Id;
            _gameId = Project.GameId;
            // Category ids are collected into an array. A null category list leaves CategoriesIds
            // null.
            _categoriesIds = Project.Categories?.Select(modCategory => modCategory.CategoryId).ToArray();
            // Enabled unless the on-disk name contains ".disabled". A null name counts as enabled
            // because null != true. For example, "mod.jar.disabled" gives false.
            _isEnabled = FileNameOnDisk?.Contains(".disabled") != true;
        }

        public DirectoryInfo GetInstallPath()
        {
            // Throws when no project is attached. Returns null when the project has no
            // CategorySection; otherwise wraps the section's Path.
            if (Project == null)
            {
                throw new ArgumentNullException(nameof(Project));
            }

            CategorySection defaultInstallCategory = null;

            if (Project.CategorySection != null)
            {
                defaultInstallCategory = Project.CategorySection;
            }

            if (defaultInstallCategory == null)
            {
                return null;
            }

            return new DirectoryInfo(defaultInstallCategory.Path);
        }

        /// <summary>
        /// Gets all file paths for all installed modules.
        /// </summary>
        public IEnumerable<string> InstalledModulePaths
        {
            get
            {
                // Returns null rather than an empty sequence when there are no modules or no
                // install folder.
                if (InstalledFile?.Modules == null || FullPath == null)
                {
                    return null;
                }

                var rootAddonsPath = FullPath.ToString();

                // Folder names are sorted before being joined to the root, so with root C:\Mods
                // and modules b and a the result is C:\Mods\a, then C:\Mods\b. The query is
                // deferred until it is enumerated.
                return InstalledFile.Modules.OrderBy(n => n.Foldername).Select(n => Path.Combine(rootAddonsPath, n.Foldername));
            }
        }

        public string InstalledFilePath
        {
            get
            {
                if (InstalledFile == null)
                {
                    return null;
                }

                if (FullPath == null || FileNameOnDisk == null)
                {
                    return null;
                }

                // FullName resolves the folder to an absolute path before the on-disk file name is
                // appended.
                return Path.Combine(FullPath.FullName, FileNameOnDisk);
            }
        }

        public void SetIsProjectEnabled(bool enabled)
        {
            _isEnabled = enabled;
        }

        public GameSectionPackageMapPackageType PackageType
        {
            // The attached project's package type wins; the stored field is used only when there
            // is no project.
            get { return Project?.PackageType ?? _packageType; }
            private set { _packageType = value; }
        }

        public InstallSource InstallSource { get; set; }
        public ModStatus Status
        {
            get { return _status; }
            private set { _status = value; }
        }

        public void SetInstanceID(Guid id)
        {
            InstanceID = id;
        }

        public void SetInstallFile(ModFile addonFile)
        {
            // Replaces the file only when IsFileDifferent reports a change. The explicit on-disk
            // name is cleared so FileNameOnDisk falls back to the new file's name.
            if (IsFileDifferent(addonFile))
            {
                FileNameOnDisk = null;
                InstalledFile = addonFile;
            }
        }

        public bool HasUpdate
        {
            get
            {
                // InstalledFile must be non-null here. There is no update if the installed id is
                // 0, if there is no latest file, or if the ids match. Otherwise an update exists
                // when the latest file is newer by FileDate or differs in IsAlternate. For
                // example, installed id 10 dated day 1 against latest id 12 dated day 3 gives
                // true.
                if (InstalledFile.Id == 0)
                {
                    return false;
                }

                if (LatestFile == null)
                {
                    return false;
                }

                if (InstalledFile.Id == LatestFile.Id)
                {
                    return false;
                }

                return
                    LatestFile.FileDate > InstalledFile.FileDate ||
                    InstalledFile.IsAlternate != LatestFile.IsAlternate;
            }
        }

        public void RefreshStatus(bool skipAddonInstancesChangedEvent = false)
        {
            // Ignored is never changed here, and the branches are tried in order. An available
            // update always gives OutOfDate. Otherwise OutOfDate becomes Normal, RecentlyUpdated
            // older than a day becomes Normal, and any status updated within the last day becomes
            // RecentlyUpdated. For example, Normal with no update and DateUpdated 2 hours ago
            // becomes RecentlyUpdated.
            if (Status != ModStatus.Ignored)
            {
                if (HasUpdate)
                {
                    SetStatus(ModStatus.OutOfDate, skipAddonInstancesChangedEvent);
                }
                else if (Status == ModStatus.OutOfDate && !HasUpdate)
                {
                    SetStatus(ModStatus.Normal, skipAddonInstancesChangedEvent);
                }
                else if (Status == ModStatus.RecentlyUpdated && DateUpdated < DateTime.UtcNow.AddDays(-1))
                {
                    SetStatus(ModStatus.Normal, skipAddonInstancesChangedEvent);
                }
                else if (DateUpdated > DateTime.UtcNow.AddDays(-1))
                {
                    SetStatus(ModStatus.RecentlyUpdated, skipAddonInstancesChangedEvent);
                }
            }
        }

        public bool SetStatus(ModStatus value, bool skipAddonInstancesChangedEvent = false)
        {
            // Returns false if the status is unchanged and true if it changed. This early return
            // is what ends the recursion started below.
            if (_status == value)
            {
                return false;
            }

            _status = value;

            // Entering RecentlyUpdated reruns RefreshStatus at once. That can move the status on
            // to OutOfDate or back to Normal, or it leaves the status unchanged.
            if (value == ModStatus.RecentlyUpdated)
            {
                RefreshStatus(true);
            }

            return true;
        }

        public bool IsFileDifferent(ModFile file)
        {
            // If either file is null, they differ unless both are null.
            if (InstalledFile == null || file == null)
            {

                return InstalledFile != file;
            }

            if (InstalledFile.Id != file.Id)
            {

                return true;
            }

            // A null installed module list counts as different, even when the new file's list is
            // also null.
            if (InstalledFile.Modules == null)
            {

                return true;
            }

            // A missing module list on the new file counts as different; otherwise the counts are
            // compared.
            if (file.Modules == null || InstalledFile.Modules.Count != file.Modules.Count)
            {

                return true;
            }

            // Takes the symmetric difference of the fingerprint sets, so any fingerprint on only
            // one side means the files differ. Duplicates collapse in a set, so {1,1,2} and
            // {1,2,2}, with equal counts, compare as not different.
            var fingerprints =
                new HashSet<long>(InstalledFile.Modules.Select(p => p.Fingerprint));
            fingerprints.SymmetricExceptWith(file.Modules.Select(p => p.Fingerprint));

            if (fingerprints.Count > 0)
            {

                return true;
            }

            return false;
        }

    }
}
