/*
 * Presents one mod installed into a game instance as a read-only snapshot: the installed and
 * latest file records, status flags, folders, links, categories, tags, authors and preferences.
 * Every setter is private, so the constructor sets all state once and the object only exposes it
 * afterwards. The source and install-source enum arguments are kept as int properties.
 */
using FenlaLia.Contract.Instance;
using FenlaLia.Contract.Mods;
using FenlaLia.Contract.Mods.Files;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenlaLia.Contract.Project
{
    public class InstalledModModel
    {
        /// <summary>Unique identifier of the metadata record for this instance</summary>
        public string Id { get; private set; }

        /// <summary>The mod identifier</summary>
        public int ModId { get; private set; }

        public int GameId { get; private set; }

        /// <summary>
        /// Stored as the integer value of the ModSourceType passed to the constructor.
        /// </summary>
        public int ModSource { get; private set; }

        public int CategoryClassId { get; private set; }

        public AddonFileModel InstalledFile { get; private set; }

        public string GameInstanceGuid { get; private set; }

        public DateTime DateInstalled { get; private set; }

        public DateTime DateUpdated { get; private set; }

        public bool IsModified { get; private set; }

        public bool IsWorkingCopy { get; private set; }

        public bool HasUpdate { get; private set; }

        public bool IsEnabled { get; private set; }

        public bool IsLocked { get; private set; }

        public bool IsCorrupted { get; private set; }

        public bool IsFuzzyMatch { get; private set; }

        /// <summary>
        /// Set from the fileNameOnDisk constructor argument, not from InstalledFile.FileName, so
        /// the two can differ.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Keeps the sequence reference as passed; a lazily evaluated sequence would be enumerated
        /// again each time it is read.
        /// </summary>
        public IEnumerable<ModAuthorModel> Authors { get; private set; }

        public ModStatus Status { get; private set; }

        public string StatusText { get; private set; }

        public InstalledModModuleModel[] ModuleFolders { get; private set; }

        public AddonFileModel LatestFile { get; private set; }

        public bool SupportsBrowseFolder { get; private set; }

        public string InstallPath { get; private set; }

        /// <summary>
        /// Stored as given and may be null; no default preferences object is created here.
        /// </summary>
        public InstalledAddonPreferencesModel Preferences { get; private set; }

		public ModTagsModel[] Tags { get; private set; }

		public string Name { get; private set; }

		public string WebsiteUrl { get; private set; }

		public string IssuesUrl { get; private set; }

		public string WikiUrl { get; private set; }

		public string ThumbnailUrl { get; private set; }

		public int PrimaryCategoryId { get; private set; }

		/// <summary>
		/// Holds the integer value of the InstallSource enum argument, so readers compare against
		/// that enum by casting.
		/// </summary>
		public int InstallSource { get; private set; }

		/// <summary>
		/// Passed in separately from PrimaryCategoryId; nothing here checks that the primary id
		/// appears in this array.
		/// </summary>
		public int[] CategoriesIds { get; private set; }

		public bool IsRequired { get; private set; }

		public string[] FilePaths { get; private set; }

		public string InstalledFilePath { get; private set; }

		public bool IsModpackPackage { get; private set; }

		public bool AllowModDistribution { get; private set; }

        /// <summary>
        /// Takes every value positionally, and the argument order does not follow the property
        /// order, so callers must match the parameter list. The last four arguments are optional:
        /// FilePaths and InstalledFilePath default to null, and IsModpackPackage and
        /// AllowModDistribution default to false.
        /// </summary>
        public InstalledModModel(string id, int modId, string name, int gameId, ModSourceType modSource, AddonFileModel installedFile, string fileNameOnDisk, string gameInstanceGuid, DateTime dateInstalled, DateTime dateUpdated, bool isModified, bool isWorkingCopy, bool hasUpdate, bool isEnabled, bool isLocked, bool isCorrupted, ModStatus status, string statusText, bool isFuzzyMatch, InstalledModModuleModel[] moduleFolders, AddonFileModel latestFile, bool supportsBrowseFolder, string installPath, string websiteUrl, string issuesUrl, string wikiUrl, string thumbnailUrl, int primaryCategoryId, IEnumerable<ModAuthorModel> authors, int categoryClassId, InstalledAddonPreferencesModel preferences, InstallSource installSource, ModTagsModel[] tags, int[] categoriesIds, bool isRequired, string[] filePaths = null, string installedFilePath = null, bool isModpackPackage = false, bool allowModDistribution = false)
        {
            Id = id;
            ModId = modId;
            Name = name;
            GameId = gameId;
            ModSource = (int)modSource;
            InstalledFile = installedFile;
            FileName = fileNameOnDisk;
            GameInstanceGuid = gameInstanceGuid;
            DateInstalled = dateInstalled;
            DateUpdated = dateUpdated;
            IsModified = isModified;
            IsWorkingCopy = isWorkingCopy;
            HasUpdate = hasUpdate;
            IsEnabled = isEnabled;
            IsLocked = isLocked;
            IsCorrupted = isCorrupted;
            Status = status;
            StatusText = statusText;
            IsFuzzyMatch = isFuzzyMatch;
            ModuleFolders = moduleFolders;
            LatestFile = latestFile;
            SupportsBrowseFolder = supportsBrowseFolder;
            InstallPath = installPath;
            WebsiteUrl = websiteUrl;
            IssuesUrl = issuesUrl;
            WikiUrl = wikiUrl;
            ThumbnailUrl = thumbnailUrl;
            PrimaryCategoryId = primaryCategoryId;
            this.InstallSource = (int)installSource;
            Authors = authors;
            CategoryClassId = categoryClassId;
            Preferences = preferences;
            Tags = tags;
            CategoriesIds = categoriesIds;
            IsRequired = isRequired;
            FilePaths = filePaths;
            InstalledFilePath = installedFilePath;
            IsModpackPackage = isModpackPackage;
            AllowModDistribution = allowModDistribution;
        }
    }
}
