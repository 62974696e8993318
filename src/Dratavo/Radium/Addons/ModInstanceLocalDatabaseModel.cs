/*
 * Flat JSON record of one installed mod as stored locally: ids, source, game and category data,
 * names, links, installed and latest file entries, install dates, status and user preferences.
 * Every property has a private setter and a JsonProperty name, so only Newtonsoft deserialization
 * fills it. Keys missing from the JSON keep their defaults: null for strings, lists and nullable
 * flags, false for bool, zero for numbers and Guid.Empty for ids.
 */
using System;
using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Newtonsoft.Json;

namespace Dratavo.Radium.Addons
{
	public class ModInstanceLocalDatabaseModel
	{
		[JsonProperty( "instanceID" )]
		public Guid InstanceID
		{
			get;
			private set;
		}

		[JsonProperty( "modSource" )]
		public ProjectSourceType ModSource
		{
			get;
			private set;
		}

		/// <summary>
		/// Read from the key "addonID" even though the property is named ModID.
		/// </summary>
		[JsonProperty( "addonID" )]
		public int ModID
		{
			get;
			private set;
		}

		[JsonProperty( "gameID" )]
		public int GameId
		{
			get;
			private set;
		}

		[JsonProperty( "categoryClassID" )]
		public int CategoryClassID
		{
			get;
			private set;
		}

		[JsonProperty( "categorySection" )]
		public CategorySectionLocalDatabaseModel CategorySection
		{
			get;
			private set;
		}

		/// <summary>
		/// Key "categoryIds"; the project instance model spells its list "categoriesIds".
		/// </summary>
		[JsonProperty( "categoryIds" )]
		public IEnumerable<int> CategoryIds
		{
			get;
			private set;
		}

		[JsonProperty( "gameInstanceID" )]
		public Guid GameInstanceID
		{
			get;
			private set;
		}

		[JsonProperty( "name" )]
		public string Name
		{
			get;
			private set;
		}

		[JsonProperty( "modFolderPath" )]
		public string ModFolderPath
		{
			get;
			private set;
		}

		[JsonProperty( "fileNameOnDisk" )]
		public string FileNameOnDisk
		{
			get;
			private set;
		}

		[JsonProperty( "authors" )]
		public List<ModAuthorLocalDatabaseModel> Authors
		{
			get;
			private set;
		}

		/// <summary>
		/// A single string kept apart from the Authors list; nothing here ties it to an entry in
		/// that list.
		/// </summary>
		[JsonProperty( "primaryAuthor" )]
		public string PrimaryAuthor
		{
			get;
			private set;
		}

		[JsonProperty( "primaryCategoryId" )]
		public int PrimaryCategoryId
		{
			get;
			private set;
		}

		[JsonProperty( "packageType" )]
		public GameSectionPackageMapPackageType PackageType
		{
			get;
			private set;
		}

		[JsonProperty( "webSiteURL" )]
		public string WebSiteURL
		{
			get;
			private set;
		}

		[JsonProperty( "issuesURL" )]
		public string IssuesURL
		{
			get;
			private set;
		}

		[JsonProperty( "wikiURL" )]
		public string WikiURL
		{
			get;
			private set;
		}

		[JsonProperty( "thumbnailUrl" )]
		public string ThumbnailUrl
		{
			get;
			private set;
		}

		[JsonProperty( "tags" )]
		public IEnumerable<ModTagsLocalDatabaseModel> Tags
		{
			get;
			private set;
		}

		/// <summary>
		/// Same model type as LatestFile below; it stays null when the key is absent.
		/// </summary>
		[JsonProperty( "installedFile" )]
		public AddonFileLocalDatabaseModel InstalledFile
		{
			get;
			private set;
		}

		[JsonProperty( "dateInstalled" )]
		public DateTime DateInstalled
		{
			get;
			private set;
		}

		[JsonProperty( "dateUpdated" )]
		public DateTime DateUpdated
		{
			get;
			private set;
		}

		[JsonProperty( "status" )]
		public ModStatus Status
		{
			get;
			private set;
		}

		[JsonProperty( "installSource" )]
		public InstallSource InstallSource
		{
			get;
			private set;
		}

		/// <summary>
		/// The three preference values are nullable, so an absent key stays null instead of
		/// becoming a release type or false.
		/// </summary>
		[JsonProperty( "preferenceReleaseType" )]
		public ProjectFileReleaseType? PreferenceReleaseType
		{
			get;
			private set;
		}

		[JsonProperty( "preferenceAutoInstallUpdates" )]
		public bool? PreferenceAutoInstallUpdates
		{
			get;
			private set;
		}

		[JsonProperty( "preferenceAlternateFile" )]
		public bool? PreferenceAlternateFile
		{
			get;
			private set;
		}

		/// <summary>
		/// Nullable here, unlike IsLocked and the other flags, so a missing "isEnabled" stays null
		/// instead of false.
		/// </summary>
		[JsonProperty( "isEnabled" )]
		public bool? IsEnabled
		{
			get;
			private set;
		}

		[JsonProperty( "isLocked" )]
		public bool IsLocked
		{
			get;
			private set;
		}

		/// <summary>
		/// An array of paths, while InstalledTargets is a List&lt;string&gt;; both stay null if
		/// their keys are absent.
		/// </summary>
		[JsonProperty( "filePaths" )]
		public string[] FilePaths
		{
			get;
			private set;
		}

		[JsonProperty( "preferenceIsIgnored" )]
		public bool PreferenceIsIgnored
		{
			get;
			private set;
		}

		[JsonProperty( "isModified" )]
		public bool IsModified
		{
			get;
			private set;
		}

		[JsonProperty( "isWorkingCopy" )]
		public bool IsWorkingCopy
		{
			get;
			private set;
		}

		[JsonProperty( "isFuzzyMatch" )]
		public bool IsFuzzyMatch
		{
			get;
			private set;
		}

		[JsonProperty( "manifestName" )]
		public string ManifestName
		{
			get;
			private set;
		}

		[JsonProperty( "installedTargets" )]
		public List<string> InstalledTargets
		{
			get;
			private set;
		}

		[JsonProperty( "latestFile" )]
		public AddonFileLocalDatabaseModel LatestFile
		{
			get;
			private set;
		}

		[JsonProperty( "allowModDistribution" )]
		public bool AllowModDistribution
		{
			get;
			private set;
		}

		/// <summary>
		/// Enum from the modpack export domain; a missing key leaves the enum's zero value.
		/// </summary>
		[JsonProperty( "exportDisabledReason" )]
		public ExportDisabledReason ExportDisabledReason
		{
			get;
			private set;
		}

		/// <summary>
		/// The group id is kept as a string, not a number.
		/// </summary>
		[JsonProperty( "groupId" )]
		public string GroupId
		{
			get;
			private set;
		}
	}
}
