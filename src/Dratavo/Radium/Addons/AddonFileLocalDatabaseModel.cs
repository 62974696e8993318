/*
 * Describes the JSON shape of one addon file record in the local database. Newtonsoft fills each
 * property by the key named in its JsonProperty attribute; the private setters leave a loaded
 * object read-only to other code. Nested lists hold dependencies, modules, sortable game versions
 * and hashes, each as its own model type.
 */
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dratavo.Radium.Addons
{
    public class AddonFileLocalDatabaseModel
    {
        /// <summary>
        /// Required.Default means a missing key is not an error, and NullValueHandling.Ignore skips
        /// a JSON null; in both cases the property keeps its default, so Id stays 0.
        /// </summary>
        [JsonProperty(PropertyName = "id", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public int Id { get; private set; }

        [JsonProperty(PropertyName = "fileName", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public string FileName { get; private set; }

        /// <summary>
        /// A missing or null fileDate leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "fileDate", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public DateTime FileDate { get; private set; }

        [JsonProperty(PropertyName = "fileLength", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public long FileLength { get; private set; }

        /// <summary>
        /// Enum properties keep the enum's zero value when the key is absent.
        /// </summary>
        [JsonProperty(PropertyName = "releaseType", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public ProjectFileReleaseType ReleaseType { get; private set; }

        [JsonProperty(PropertyName = "fileStatus", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public ProjectFileStatus FileStatus { get; private set; }

        [JsonProperty(PropertyName = "downloadUrl", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public string DownloadUrl { get; private set; }

        [JsonProperty(PropertyName = "isAlternate", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public bool IsAlternate { get; private set; }

        /// <summary>
        /// A missing key and an explicit 0 both read as 0 and cannot be told apart, as for
        /// ServerPackFileId.
        /// </summary>
        [JsonProperty(PropertyName = "alternateFileId", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public int AlternateFileId { get; private set; }

        [JsonProperty(PropertyName = "serverPackFileId", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public int ServerPackFileId { get; private set; }

        /// <summary>
        /// This list is null, not empty, when the key is missing or null, as are Modules,
        /// GameVersion, SortableGameVersion and Hashes, so readers must check for null.
        /// </summary>
        [JsonProperty(PropertyName = "dependencies", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public List<AddonFileDependencyLocalDatabaseModel> Dependencies { get; private set; }

        [JsonProperty(PropertyName = "isAvailable", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public bool IsAvailable { get; private set; }

        [JsonProperty(PropertyName = "modules", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public List<AddonFileModuleLocalDatabaseModel> Modules { get; private set; }

        /// <summary>
        /// A 64-bit value, so fingerprints larger than the int range load intact.
        /// </summary>
        [JsonProperty(PropertyName = "packageFingerprint", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public long PackageFingerprint { get; private set; }

        /// <summary>
        /// Reads a JSON array of strings despite the singular key name.
        /// </summary>
        [JsonProperty(PropertyName = "gameVersion", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public List<string> GameVersion { get; private set; }

        [JsonProperty(PropertyName = "sortableGameVersion", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public List<SortableGameVersionLocalDatabaseModel> SortableGameVersion { get; private set; }

        /// <summary>
        /// Kept as a raw string; its contents are not parsed here.
        /// </summary>
        [JsonProperty(PropertyName = "installMetadata", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public string InstallMetadata { get; private set; }

        [JsonProperty(PropertyName = "isCompatibleWithClient", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public bool IsCompatibleWithClient { get; private set; }

        [JsonProperty(PropertyName = "isEarlyAccessContent", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public bool IsEarlyAccessContent { get; private set; }

        [JsonProperty(PropertyName = "restrictProjectFileAccess", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public ProjectRestrictProjectFileAccess RestrictProjectFileAccess { get; private set; }

        [JsonProperty(PropertyName = "projectStatus", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public ProjectStatus ProjectStatus { get; private set; }

        [JsonProperty(PropertyName = "projectId", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public int ProjectId { get; private set; }

        /// <summary>
        /// Read from its own key, separately from FileName.
        /// </summary>
        [JsonProperty(PropertyName = "fileNameOnDisk", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public string FileNameOnDisk { get; private set; }

        [JsonProperty(PropertyName = "hashes", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public List<FileHashLocalDatabaseModel> Hashes { get; private set; }
    }
}
