using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FenlaLia.Contract.Games;
using FenlaLia.Contract.Games.Sync;
using FenlaLia.Contract.Mods;
using FenlaLia.Contract.Project;

namespace FenlaLia.Contract.Modpack {
	/// <summary>
	/// Read-only snapshot of an installed modpack instance; every property has a private setter, so
	/// values are fixed once the constructor has run.
	/// </summary>
	public class ModpackInstanceModel {
		public string id { get; private set; }

		public string name { get; private set; }

		public IEnumerable<ModAuthorModel> authors { get; private set; }

		public string gameVersion { get; private set; }

		public string installPath { get; private set; }

		public int gameId { get; private set; }

		public int installedAddonCount { get; private set; }

		public int? gameVersionTypeId { get; private set; }

		public string profileImagePath { get; private set; }

		public string groupId { get; private set; }

		public bool allowContentManagement { get; private set; }

		public DateTime creationDate { get; private set; }

		public DateTime lastPlayed { get; private set; }

		public int playedCount { get; private set; }

		public bool hasUpdate { get; private set; }

		public int projectId { get; private set; }

		public int fileId { get; private set; }

		public AddonFileModel installedFile { get; private set; }

		public bool isUserCreated { get; private set; }

		/// <summary>
		/// The guid parameter is stored as id; a caller passing arguments by position must keep
		/// this order, since several neighbouring parameters share a type and a swap would still
		/// compile.
		/// </summary>
		public ModpackInstanceModel(
			string guid,
			string name,
			ModAuthorModel[] authors,
			string installPath,
			int gameId,
			int installedAddonCount,
			string profileImagePath,
			bool allowContentManagement,
			bool hasUpdate,
			int projectId,
			int fileId,
			AddonFileModel installedFile,
			bool isUserCreated,
			string gameVersion,
			DateTime creationDate,
			DateTime lastPlayed,
			int playedCount,
			string groupId,
			int? gameVersionTypeId
		) {
			this.id = guid;
			this.name = name;
			// The array is kept as given, not copied, so later changes to it through the caller's
			// reference show through authors.
			this.authors = authors;
			this.installPath = installPath;
			this.gameId = gameId;
			this.gameVersionTypeId = gameVersionTypeId;
			this.installedAddonCount = installedAddonCount;
			this.gameVersion = gameVersion;
			this.profileImagePath = profileImagePath;
			this.hasUpdate = hasUpdate;
			this.projectId = projectId;
			this.fileId = fileId;
			this.installedFile = installedFile;
			this.creationDate = creationDate;
			this.lastPlayed = lastPlayed;
			this.playedCount = playedCount;
			this.groupId = groupId;
			this.isUserCreated = isUserCreated;
			// allowContentManagement is assigned last but has no dependency on the other fields;
			// the order of these assignments carries no meaning.
			this.allowContentManagement = allowContentManagement;
		}
	}

	public class ModpackInstallPrepareArgs : BaseServiceRequest<ModpackInstallPrepareArgs> {
		/// <summary>
		/// The id of the project being installed
		/// </summary>
		public int ProjectId { get; set; }

		/// <summary>
		/// The id of the file being installed.
		/// </summary>
		public int FileId { get; set; }
	}

	public class CreateCustomInstanceArgs : BaseServiceRequest<CreateCustomInstanceArgs> {
		/// <summary>
		/// Name of the instance, must be unique - if not the result will contain the name suffixed with (#)
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Game id of the instance being created
		/// </summary>
		public int GameId { get; set; }

		/// <summary>
		/// (optional) Author of the modpack, defaults to the current dratavo user
		/// </summary>
		public string Author { get; set; }

		/// <summary>
		/// The game version used by some game instances, mainly used by Pro to distinguish the friendly name of a custom instance
		/// </summary>
		public string GameVersion { get; set; }

		/// <summary>
		/// Custom profile image of this modpack
		/// </summary>
		public string ProfileImagePath { get; set; }

		/// <summary>
		/// Optional group id that this instance belongs to (React)
		/// </summary>
		public string GroupId { get; set; }
	}

	public class ModpackIdArgs : BaseServiceRequest<ModpackIdArgs> {
		/// <summary>
		/// The identifier of the modpack instance
		/// </summary>
		public string ModpackId { get; set; }
	}

	public class GetModpackFileArgs : BaseServiceRequest<GetModpackFileArgs> {
		/// <summary>
		/// Project identifier for the target file
		/// </summary>
		public int ProjectId { get; set; }

		/// <summary>
		/// File identifier for the target file
		/// </summary>
		public int FileId { get; set; }
	}

	public class BackupModpackInstanceArgs : BaseServiceRequest<BackupModpackInstanceArgs> {
		/// <summary>
		/// The modpack instance id that should be backed up
		/// </summary>
		public string ModpackId { get; set; }

		/// <summary>
		/// Operation id to track progress of this request
		/// </summary>
		public string OperationId { get; set; }
	}

	public class SetModpackInstalledFileArgs : BaseServiceRequest<SetModpackInstalledFileArgs> {
		/// <summary>
		/// The modpack instance that's having an updated file set
		/// </summary>
		public string ModpackId { get; set; }

		/// <summary>
		/// The new file id that will be set as the installed file
		/// </summary>
		public int FileId { get; set; }
	}

	public class RestoreModpackInstanceArgs : BaseServiceRequest<RestoreModpackInstanceArgs> {
		/// <summary>
		/// Unlike the other request types in this file, these properties carry no summary; the
		/// shape is all the code gives.
		/// </summary>
		public string ModpackId { get; set; }

		public string BackupPath { get; set; }

		public string Snapshot { get; set; }
	}

	public class DeleteModpackBackupArgs : BaseServiceRequest<DeleteModpackBackupArgs> {
		/// <summary>
		/// The path to the backup to delete
		/// </summary>
		public string BackupPath { get; set; }
	}

	public class RefreshInstalledFileAvailabilityArgs {
		/// <summary>
		/// The id of the origin game instance
		/// </summary>
		[JsonProperty("instanceId")]
		public string InstanceId { get; set; }

		[JsonProperty("gameId")]
		public int GameId { get; set; }

		/// <summary>
		/// Accepts either a parsed JObject or raw JSON text. Any other type fails the string cast,
		/// and that failure is wrapped like a parse error, so callers see one exception type for
		/// both.
		/// </summary>
		public static RefreshInstalledFileAvailabilityArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<RefreshInstalledFileAvailabilityArgs>();
				} else {
					// A null argument is not a JObject, and Newtonsoft rejects null text, so the
					// wrapping exception below is thrown rather than null being returned.
					return JsonConvert.DeserializeObject<RefreshInstalledFileAvailabilityArgs>((string)json);
				}
			} catch(Exception err) {
				// The original error is kept as the inner exception; the message only names the
				// target type.
				throw new Exception("Unable to parse RefreshInstalledFileAvailabilityArgs", err);
			}
		}
	}

	public class ResolveMcInstancePathsArgs {
		/// <summary>
		/// Folder path where the unpacked mc instance files are saved.
		/// </summary>
		public string TempFolderPath { get; set; }

		/// <summary>
		/// Sanitized folder name for the instance.
		/// </summary>
		public string SanitizedName { get; set; }

		/// <summary>
		/// Profile image folder name for the instance.
		/// </summary>
		public string ManifestImage { get; set; }

		public static ResolveMcInstancePathsArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<ResolveMcInstancePathsArgs>();
				} else {
					return JsonConvert.DeserializeObject<ResolveMcInstancePathsArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse ResolveMcInstancePathsArgs", err);
			}
		}
	}

	public class ResolveModloaderApiModArgs {
		/// <summary>
		/// Instance GUID to resolve mod loader files for
		/// </summary>
		[JsonProperty("instanceId")]
		public string InstanceId { get; set; }

		/// <summary>
		/// Project IDs already resolved by the caller, so that those results are skipped to avoid duplicates.
		/// </summary>
		[JsonProperty("existingProjectIds")]
		public List<int> ExistingProjectIds { get; set; } = new List<int>();

		public static ResolveModloaderApiModArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<ResolveModloaderApiModArgs>();
				} else {
					return JsonConvert.DeserializeObject<ResolveModloaderApiModArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse ResolveModloaderApiModArgs", err);
			}
		}
	}

	public class ResolveModloaderApiModResult {
		[JsonProperty("projectId")]
		public int ProjectId { get; set; }

		[JsonProperty("fileId")]
		public int FileId { get; set; }
	}

	public class ResolveModLoaderVersionArgs {
		/// <summary>
		/// Instance GUID — used to look up the instance's mod loader preference.
		/// </summary>
		public string InstanceId { get; set; }

		/// <summary>
		/// The Minecraft version (e.g. "1.20.1") used to filter loader versions.
		/// </summary>
		public string McVersion { get; set; }

		/// <summary>
		/// Mod loaders listed in the modpack manifest. Used to select the version when the preference is None.
		/// </summary>
		public List<ManifestModLoaderEntry> ManifestModLoaders { get; set; }

		public class ManifestModLoaderEntry {
			/// <summary>
			/// Mod loader id, e.g. "forge-47.2.0" or "neoforge-20.4.100".
			/// </summary>
			[JsonProperty("id")]
			public string Id { get; set; }

			/// <summary>
			/// Nullable so that a missing "primary" flag can be told apart from an explicit false.
			/// </summary>
			[JsonProperty("primary")]
			public bool? Primary { get; set; }
		}

		/// <summary>
		/// Same two-input pattern as the other FromJson helpers; no JsonProperty names are set
		/// here, so keys match by property name.
		/// </summary>
		public static ResolveModLoaderVersionArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<ResolveModLoaderVersionArgs>();
				} else {
					return JsonConvert.DeserializeObject<ResolveModLoaderVersionArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse ResolveModLoaderVersionArgs", err);
			}
		}
	}

	public class RunModpackInstallerForImportArgs {
		/// <summary>
		/// Instance ID of the instance being imported into.
		/// </summary>
		public string InstanceId { get; set; }

		/// <summary>
		/// OperationId for log polling.
		/// </summary>
		public string OperationId { get; set; }

		/// <summary>
		/// Temp directory where the manifest was extracted (used for custom installer module discovery).
		/// </summary>
		public string TempDir { get; set; }

		/// <summary>
		/// Relative file paths to exclude from installation.
		/// </summary>
		public string[] ExcludedFiles { get; set; }

		public static RunModpackInstallerForImportArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<RunModpackInstallerForImportArgs>();
				} else {
					return JsonConvert.DeserializeObject<RunModpackInstallerForImportArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse RunModpackInstallerForImportArgs", err);
			}
		}
	}

	public class SetInstanceInstallActiveArgs {
		/// <summary>
		/// Instance ID to flag.
		/// </summary>
		public string InstanceId { get; set; }

		/// <summary>
		/// True to mark install as active, false to release.
		/// </summary>
		public bool Active { get; set; }

		public static SetInstanceInstallActiveArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<SetInstanceInstallActiveArgs>();
				} else {
					return JsonConvert.DeserializeObject<SetInstanceInstallActiveArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse SetInstanceInstallActiveArgs", err);
			}
		}
	}

	/// <summary>
	/// Every optional setting is nullable so a partial update can tell "not sent" (null) apart from
	/// an explicit false or zero.
	/// </summary>
	public class UpdateModpackPropertiesRequest : BaseServiceRequest<UpdateModpackPropertiesRequest> {
		[JsonProperty("minecraftInstanceGuid")]
		public string MinecraftInstanceGuid { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("isUnlocked")]
		public bool? IsUnlocked { get; set; }

		[JsonProperty("isMemoryOverride")]
		public bool? IsMemoryOverride { get; set; }

		[JsonProperty("allocatedMemory")]
		public int? AllocatedMemory { get; set; }

		[JsonProperty("memoryAllocatedType")]
		public IO.MinecraftMemoryAllocatedType? MemoryAllocatedType { get; set; }

		[JsonProperty("javaArgsOverride")]
		public string JavaArgsOverride { get; set; }

		[JsonProperty("environmentVariablesOverride")]
		public Dictionary<string, string> EnvironmentVariablesOverride { get; set; }

		[JsonProperty("javaVersionOverride")]
		public string JavaVersionOverride { get; set; }

		/// <summary>
		/// The release type users wish to have when updating.
		/// </summary>
		[JsonProperty("preferredReleaseType")]
		public ProjectFileReleaseType? PreferredReleaseType { get; set; }

		[JsonProperty("profileImagePath")]
		public string ProfileImagePath { get; set; }

		/// <summary>
		/// The private setter still lets Newtonsoft fill this value from JSON, but code cannot
		/// assign it, so it only travels inward through deserialization.
		/// </summary>
		[JsonProperty(PropertyName = "lastPlayed")]
		public DateTime? LastPlayed { get; private set; }

		/// <summary>
		/// Filled only by deserialization, like LastPlayed.
		/// </summary>
		[JsonProperty(PropertyName = "playedCount")]
		public int? PlayedCount { get; private set; }

		[JsonProperty(PropertyName = "timePlayed")]
		public long? TimePlayed { get; set; }

		[JsonProperty("groupId")]
		public string GroupId { get; set; }
	}
}
