/*
 * Tracks one installed copy of a project: which file is installed, where it lives, and a status
 * that comes from comparing the installed file with the latest one. SetProject copies name,
 * author, URL, category and id data from a Project into backing fields, and several getters prefer
 * the live Project value and fall back to those copies. RefreshStatus and SetStatus work together
 * to move between Normal, OutOfDate and RecentlyUpdated based on HasUpdate and DateUpdated, while
 * Ignored pins the status. IsFileDifferent decides whether SetInstallFile replaces the installed
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects.Files;
using Dratavo.Extensions;

namespace Dratavo.Domain.Projects
{
	public class ProjectInstance : IProjectInstance
	{
		#region Properties & Fields

		private Guid _instanceID;

		/// <summary>
		/// Generated lazily: the first read of an empty id creates a new Guid and stores it, so
		/// repeated reads return the same value. SetInstanceID can override it, and assigning
		/// Guid.Empty makes the next read generate a new id.
		/// </summary>
		public Guid InstanceID
		{
			get
			{
				if (_instanceID == Guid.Empty)
					_instanceID = Guid.NewGuid();
				return _instanceID;
			}
			private set => _instanceID = value;
		}

		private ModStatus _status;
		private ProjectFile _latestFile;
		private string _thumbnailUrl;
		private GameSectionPackageMapPackageType _packageType;
		private string _fileNameOnDisk;
		private int _categoryClassId;
		private bool _allowModDistribution;
		private string _groupId;
		private string _name;
		private IEnumerable<ProjectAuthor> _authors;
		private string _primaryAuthor;
		private int _primaryCategoryId;
		private string _websiteUrl;
		private string _issuesUrl;
		private string _wikiUrl;
		private int _projectId;
		private int _gameId;
		private IEnumerable<int> _categoriesIds;
		private bool _isEnabled;
		private bool _isLocked;
		private string _modsFolderPath;
		private string _installPath;

		public bool IsModified { get; set; } = false;

		public bool IsWorkingCopy { get; set; } = false;

		public bool IsFuzzyMatch { get; set; } = false;

		/// <summary>
		/// Set to the UTC time at which the object was created, and this class never changes it
		/// afterwards.
		/// </summary>
		public DateTime DateInstalled { get; private set; } = DateTime.UtcNow;

		public List<string> InstalledTargets { get; private set; } = new List<string>();

		public ProjectInstance()
		{
		}

		/// <summary>
		/// Goes through SetProject first, so a null project throws before any other field is set.
		/// DateUpdated is stamped with the current UTC time, so while no update is pending,
		/// RefreshStatus reports RecentlyUpdated for the next day.
		/// </summary>
		public ProjectInstance(Project project, ProjectFile projectFile, string modsFolderPath, string installPath)
		{
			SetProject(project);
			DateUpdated = DateTime.UtcNow;
			InstalledFile = projectFile;
			_status = ModStatus.Normal;
			_modsFolderPath = modsFolderPath;
			_installPath = installPath;
		}

		public IEnumerable<int> CategoriesIds
		{
			get => _categoriesIds;
			private set => _categoriesIds = value;
		}

		/// <summary>
		/// Uses the project's category section id when it is present and nonzero; otherwise it
		/// returns the backing field.
		/// </summary>
		public int CategoryClassID
		{
			get => Project?.CategorySection?.GameCategoryId != null && Project?.CategorySection?.GameCategoryId != default(int)
				? Project.CategorySection.GameCategoryId
				: _categoryClassId;
			private set => _categoryClassId = value;
		}

		public bool AllowModDistribution
		{
			get => _allowModDistribution;
			private set => _allowModDistribution = value;
		}

		public string GroupId
		{
			get => _groupId;
			private set => _groupId = value;
		}

		public string Name
		{
			get => _name;
			private set => _name = value;
		}

		public IEnumerable<ProjectAuthor> Authors
		{
			get => _authors;
			private set => _authors = value;
		}

		public string PrimaryAuthor
		{
			get => _primaryAuthor;
			private set => _primaryAuthor = value;
		}

		public int PrimaryCategoryId
		{
			get => _primaryCategoryId;
			private set => _primaryCategoryId = value;
		}

		public string WebsiteUrl
		{
			get => _websiteUrl;
			private set => _websiteUrl = value;
		}

		/// <summary>
		/// IssuesUrl and WikiUrl both prefer the live project's URL. They fall back to the copy
		/// taken in SetProject only when the project or its URL is null.
		/// </summary>
		public string IssuesUrl
		{
			get => Project?.IssuesUrl ?? _issuesUrl;
			private set => _issuesUrl = value;
		}

		public string WikiUrl
		{
			get => Project?.WikiUrl ?? _wikiUrl;
			private set => _wikiUrl = value;
		}

		public string ThumbnailUrl
		{
			// Order of choice: the stored thumbnail, then the project's default attachment
			// thumbnail, then the primary category avatar. The avatar is used only when both
			// thumbnail sources are null.
			get => _thumbnailUrl ?? Project?.DefaultAttachment?.ThumbnailUrl ?? Project?.PrimaryCategory?.AvatarUrl;
			private set => _thumbnailUrl = value;
		}

		public ProjectFile LatestFile
		{
			// Without an explicit value, takes the entry in Project.LatestFiles whose Id equals
			// ModID, otherwise the first entry, otherwise null.
			get => _latestFile ?? Project?.LatestFiles?.FirstOrDefault(p => p.Id == ModID) ?? Project?.LatestFiles?.FirstOrDefault();
			private set => _latestFile = value;
		}

		/// <summary>
		/// True only for out-of-date instances whose latest file exists and is not early-access
		/// content. Ignored instances never qualify, because their status is Ignored rather than
		/// OutOfDate.
		/// </summary>
		public bool IncludeInUpdateAll => Status == ModStatus.OutOfDate && LatestFile != null && !LatestFile.IsEarlyAccessContent;

		public int ModID
		{
			get => _projectId;
			private set => _projectId = value;
		}

		public int GameId
		{
			get => _gameId;
			private set => _gameId = value;
		}

		public bool Ignored
		{
			get => _status == ModStatus.Ignored;
			// Setting true pins Ignored, because RefreshStatus returns early for that status.
			// Setting false resets the status to Normal and then recomputes it, so an instance
			// with a pending update goes straight to OutOfDate.
			set
			{
				if (value)
					SetStatus(ModStatus.Ignored);
				else
					SetStatus(ModStatus.Normal);
				RefreshStatus();
			}
		}

		public string ModsFolderPath
		{
			get => _modsFolderPath;
			private set => _modsFolderPath = value;
		}

		public string InstallPath
		{
			get => _installPath;
			private set => _installPath = value;
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			private set => _isEnabled = value;
		}

		public bool IsLocked
		{
			get => _isLocked;
			private set => _isLocked = value;
		}

		public bool GetIsEnabled()
		{
			return IsEnabled;
		}

		public bool GetIsLocked()
		{
			return IsLocked;
		}

		/// <summary>
		/// Drives RecentlyUpdated: RefreshStatus compares this value with one day before the
		/// current UTC time.
		/// </summary>
		public DateTime DateUpdated { get; set; }

		/// <summary>
		/// An explicit name wins. Otherwise the installed file's on-disk name is used, and that in
		/// turn falls back to the file's FileName. SetInstallFile clears the explicit name when the
		/// file changes.
		/// </summary>
		public string FileNameOnDisk
		{
			get => _fileNameOnDisk ?? InstalledFile?.FileNameOnDisk;
			set => _fileNameOnDisk = value;
		}

		public string[] FilePaths { get; private set; }

		/// <summary>
		/// The public setter assigns directly, skipping the comparison and on-disk name reset that
		/// SetInstallFile performs.
		/// </summary>
		public ProjectFile InstalledFile { get; set; }

		public Project Project { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// Takes a snapshot of project fields into the backing fields, so getters that do not
		/// consult Project still have values. IsEnabled becomes true when any module of the
		/// project's default file has a folder name without ".disabled"; an empty module list gives
		/// false. A project without categories leaves CategoriesIds null rather than empty.
		/// </summary>
		public void SetProject(Project mod)
		{
			if (mod == null)
				throw new ArgumentNullException(nameof(mod));
			Project = mod;

			_name = Project.Name;
			_authors = Project.Authors;
			_primaryAuthor = Project.PrimaryAuthorName;
			_primaryCategoryId = Project.PrimaryCategoryId;
			_websiteUrl = Project.WebsiteUrl;
			_issuesUrl = Project.IssuesUrl;
			_wikiUrl = Project.WikiUrl;
			_thumbnailUrl = Project.DefaultAttachment?.ThumbnailUrl;

			_projectId = Project.Id;
			_gameId = Project.GameId;
			_categoriesIds = Project.Categories?.Select(modCategory => modCategory.CategoryId).ToArray();
			_isEnabled = Project.DefaultFile.Modules.Any(m => !m.Foldername.Contains(".disabled"));
		}

		/// <summary>
		/// Null unless an installed file, a mods folder and an on-disk name are all present.
		/// Otherwise the folder and file name are joined with Path.Combine.
		/// </summary>
		public string InstalledFilePath
		{
			get
			{
				if (InstalledFile == null)
					return null;

				if (ModsFolderPath == null || FileNameOnDisk == null)
					return null;

				return Path.Combine(ModsFolderPath, FileNameOnDisk);
			}
		}

		public void SetIsEnabled(bool enabled)
		{
			_isEnabled = enabled;
		}

		public void SetIsLocked(bool isLocked)
		{
			_isLocked = isLocked;
		}

		public GameSectionPackageMapPackageType PackageType
		{
			// Returns the live project's package type when a project is set, and the backing field
			// otherwise.
			get => Project?.PackageType ?? _packageType;
			private set => _packageType = value;
		}

		public InstallSource InstallSource { get; set; }

		public ModStatus Status
		{
			get => _status;
			private set => _status = value;
		}

		public void SetInstanceID(Guid id)
		{
			InstanceID = id;
		}

		public void SetModsFolderPath(string modsFolderPath)
		{
			_modsFolderPath = modsFolderPath;
		}

		public void SetInstallPath(string installPath)
		{
			_installPath = installPath;
		}

		/// <summary>
		/// Replaces the installed file only when IsFileDifferent says the new one differs, and then
		/// clears the explicit on-disk name so FileNameOnDisk follows the new file. Passing a file
		/// with the same id and the same module fingerprints keeps any custom on-disk name.
		/// </summary>
		public void SetInstallFile(ProjectFile addonFile)
		{
			if (IsFileDifferent(addonFile))
			{
				FileNameOnDisk = null;
				InstalledFile = addonFile;
			}
		}

		/// <summary>
		/// Reports no update when the installed file has Id 0, such as a file built by
		/// ProjectFile.CreateLocalModFile, or when no latest file is known. Example: installed id 5
		/// and latest id 7 with a later FileDate gives true; an earlier or equal date gives true
		/// only if IsAlternate differs.
		/// </summary>
		public bool HasUpdate
		{
			get
			{
				if (InstalledFile == null)
					return false;

				if (InstalledFile.Id == 0)
					return false;

				if (LatestFile == null)
					return false;

				if (InstalledFile.Id == LatestFile.Id)
					return false;

				// the latest file is newer, so we have an update
				if (LatestFile.FileDate > InstalledFile.FileDate)
					return true;

				// else if alternate flags are different based on user's preference, we must also update
				if (InstalledFile.IsAlternate != LatestFile.IsAlternate)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Ignored returns at once. A pending update sets OutOfDate. An OutOfDate instance with no
		/// update goes to Normal even if it was just updated, and the next call then promotes it to
		/// RecentlyUpdated if DateUpdated is within a day. RecentlyUpdated expires to Normal once
		/// DateUpdated is more than a day old.
		/// </summary>
		public void RefreshStatus(bool skipAddonInstancesChangedEvent = false)
		{
			if (Status == ModStatus.Ignored)
				return;

			if (HasUpdate)
				SetStatus(ModStatus.OutOfDate, skipAddonInstancesChangedEvent);
			else if (Status == ModStatus.OutOfDate && !HasUpdate)
				SetStatus(ModStatus.Normal, skipAddonInstancesChangedEvent);
			else if (Status == ModStatus.RecentlyUpdated && DateUpdated < DateTime.UtcNow.AddDays(-1))
				SetStatus(ModStatus.Normal, skipAddonInstancesChangedEvent);
			else if (DateUpdated > DateTime.UtcNow.AddDays(-1))
				SetStatus(ModStatus.RecentlyUpdated, skipAddonInstancesChangedEvent);
		}

		/// <summary>
		/// Returns false and does nothing when the status is unchanged. Entering RecentlyUpdated
		/// re-runs RefreshStatus at once, which drops to OutOfDate if an update is pending or to
		/// Normal if DateUpdated is over a day old. The recursion ends because the nested call
		/// either sets a different status or finds RecentlyUpdated already set.
		/// </summary>
		public bool SetStatus(ModStatus value, bool skipAddonInstancesChangedEvent = false)
		{
			if (_status == value)
				return false;

			_status = value;

			if((value == ModStatus.RecentlyUpdated))
				RefreshStatus(true);

			return true;
		}

		/// <summary>
		/// Two nulls count as equal, and a single null counts as different. With both files
		/// present, they differ on id, on a missing installed module list, or on a missing or
		/// differently sized module list.
		/// </summary>
		public bool IsFileDifferent(ProjectFile file)
		{
			if (InstalledFile == null || file == null)
				return InstalledFile != file;

			if (InstalledFile.Id != file.Id)
				return true;

			if (InstalledFile.Modules == null)
				return true;

			// A missing module list on the other file counts as different.
			if (file.Modules == null || InstalledFile.Modules.Count != file.Modules.Count)
				return true;

			// Symmetric difference of the two fingerprint sets: an empty result means the
			// fingerprints are the same. Duplicates collapse, so modules [A, A, B] and [A, B, B]
			// have equal counts and the same set, and count as not different.
			var unmatchedFingerprints = new HashSet<long>(InstalledFile.Modules.Select(p => p.Fingerprint));
			unmatchedFingerprints.SymmetricExceptWith(file.Modules.Select(p => p.Fingerprint));

			if (unmatchedFingerprints.Count > 0)
				return true;

			return false;
		}

		/// <summary>
		/// Each path is trimmed and normalized, then copied into an array, so later changes to the
		/// source sequence are not reflected.
		/// </summary>
		public void SetFilePaths(IEnumerable<string> filePaths)
		{
			FilePaths = filePaths.Select(filePath => filePath.TrimAndNormalizePath()).ToArray();
		}

		#endregion
	}
}
