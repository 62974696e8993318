/*
 * JSON record of one installed project kept locally, sharing most fields with
 * ModInstanceLocalDatabaseModel and adding an install path. Properties have private setters and
 * JsonProperty names, so only Newtonsoft deserialization fills them. Absent keys leave null,
 * false, zero or Guid.Empty.
 */
using System;
using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Newtonsoft.Json;

namespace Dratavo.Radium.Addons
{
    public class ProjectInstanceLocalDatabaseModel
    {
        [JsonProperty( "instanceID" )]
        public Guid InstanceID
        {
            get;
            private set;
        }

        /// <summary>
        /// ModID is read from "projectID", where the mod model uses "addonID".
        /// </summary>
        [JsonProperty( "projectID" )]
        public int ModID
        {
            get;
            private set;
        }

        /// <summary>
        /// Key "gameId", where the mod model uses "gameID".
        /// </summary>
        [JsonProperty( "gameId" )]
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

        /// <summary>
        /// Key "categoriesIds", unlike the mod model's "categoryIds".
        /// </summary>
        [JsonProperty( "categoriesIds" )]
        public IEnumerable<int> CategoriesIds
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
        /// A plain string kept apart from the Authors list.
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

        [JsonProperty( "thumbnailUrl" )]
        public string ThumbnailUrl
        {
            get;
            private set;
        }

        /// <summary>
        /// Null when the key is missing, as is LatestFile further down.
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

        /// <summary>
        /// A plain bool here, so a missing "isEnabled" reads as false, where the mod model keeps
        /// null.
        /// </summary>
        [JsonProperty( "isEnabled" )]
        public bool IsEnabled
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
        /// Null if the key is missing; no empty array is created.
        /// </summary>
        [JsonProperty( "filePaths" )]
        public string[] FilePaths
        {
            get;
            private set;
        }
        
        /// <summary>
        /// A missing key reads as false.
        /// </summary>
        [JsonProperty( "allowModDistribution" )]
        public bool AllowModDistribution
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

        [JsonProperty( "groupId" )]
        public string GroupId
        {
            get;
            private set;
        }

        /// <summary>
        /// The one property with no counterpart in the mod model; null when absent.
        /// </summary>
        [JsonProperty( "installPath" )]
        public string InstallPath
        {
            get;
            private set;
        }
    }
}
