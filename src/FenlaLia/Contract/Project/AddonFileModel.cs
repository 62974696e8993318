/*
 * Describes one addon file for JSON exchange: its identity, name, date, status, release type,
 * size, game versions, modules and availability. Json.NET reads and writes the properties marked
 * JsonProperty even where the setter is private. The two arrays and the environment type tagged
 * NullValueHandling.Ignore are left out of the output when they are null.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Mods.Files;
using FenlaLia.Contract.Modpacks;
using Newtonsoft.Json;

namespace FenlaLia.Contract.Project
{
    public class AddonFileModel
    {

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AddonFileDependencyModel[] Dependencies { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public FileHashModel[] Hashes { get; set; }

        [JsonProperty]
        public int ID { get; set; }
        [JsonProperty]
        public string FileName { get; set; }

		[JsonProperty]
		public double FileDate { get; set; }

		[JsonProperty]
		public ProjectFileStatus FileStatus { get; set; }

        [JsonProperty]
        public ProjectFileReleaseType ReleaseType { get; set; }

        [JsonProperty]
        public long Size { get; set; }

		[JsonProperty]
        public string[] GameVersions { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public FileEnvironmentTypeModel? FileEnvironmentType { get; private set; }

        [JsonProperty]
        public int[] SupportedGameVersionTypeIds { get; set; }

        [JsonProperty]
        public AddonFileModuleModel[] Modules { get; private set; }

        [JsonProperty]
        public bool IsEarlyAccessContent { get; private set; }

        [JsonProperty]
        public bool IsAvailable { get; private set; }

        [JsonProperty]
        public int ServerPackFileId { get; private set; }

        /// <summary>
        /// With no parameterless constructor, Json.NET builds instances through this one by
        /// matching parameter names to JSON keys. Dependencies and Hashes are not parameters, so
        /// they are filled only through their public setters, and fileEnvironmentType defaults to
        /// null.
        /// </summary>
        public AddonFileModel(int iD, string fileName, double fileDate, ProjectFileStatus fileStatus, ProjectFileReleaseType releaseType, long size, string[] gameVersions, int[] supportedGameVersionTypeIds, AddonFileModuleModel[] modules, bool isEarlyAccessContent, bool isAvailable, int serverPackFileId, FileEnvironmentTypeModel? fileEnvironmentType = null)
        {
            ID = iD;
            FileName = fileName;
            FileDate = fileDate;
            FileStatus = fileStatus;
            ReleaseType = releaseType;
            Size = size;
            GameVersions = gameVersions;
            SupportedGameVersionTypeIds = supportedGameVersionTypeIds;
            Modules = modules;
            IsEarlyAccessContent = isEarlyAccessContent;
            IsAvailable = isAvailable;
            ServerPackFileId = serverPackFileId;
            FileEnvironmentType = fileEnvironmentType;
        }
    }
}
