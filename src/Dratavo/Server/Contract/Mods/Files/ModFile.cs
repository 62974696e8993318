/*
 * Describes one mod file as carried in JSON, with its name, date, size, release type, status,
 * download address and owning game and mod. It also holds links to alternate and server-pack
 * files, dependencies, modules, fingerprints, supported game versions and hashes. Every property
 * maps to a fixed key and none is required. Value-type properties such as ids, flags and sizes
 * cannot be null, so they are always written and read as 0 or false when missing, while lists and
 * strings stay null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Server.Contract.Mods.Files
{
	public class ModFile
	{
		[JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int Id { get; set; }

		// file settings
		[JsonProperty("fileName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string FileName { get; set; }
		/// <summary>
		/// A DateTime value: an absent key leaves it at DateTime.MinValue.
		/// </summary>
		[JsonProperty("fileDate", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public DateTime FileDate { get; set; }
		[JsonProperty("fileLength", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public long FileLength { get; set; }
		[JsonProperty("releaseType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public ProjectFileReleaseType ReleaseType { get; set; }
		[JsonProperty("fileStatus", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public ProjectFileStatus FileStatus { get; set; }
		[JsonProperty("downloadUrl", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string DownloadUrl { get; set; }
		[JsonProperty("gameId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int GameId { get; set; }

		// dependencies
		[JsonProperty("exposeAsAlternative", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public bool ExposeAsAlternative { get; set; }
		/// <summary>
		/// An id of 0 is what a missing key produces, so 0 here and in ServerPackFileId cannot be
		/// told apart from an absent link.
		/// </summary>
		[JsonProperty("alternateFileId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int AlternateFileId { get; set; }
		[JsonProperty("serverPackFileId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int ServerPackFileId { get; set; }
		/// <summary>
		/// Each entry names a mod id and a relation type, not a file id.
		/// </summary>
		[JsonProperty("dependencies", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<ModFileDependency> Dependencies { get; set; }

		[JsonProperty("isAvailable", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public bool IsAvailable { get; set; }
		[JsonProperty("modules", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<ModFileModule> Modules { get; set; }
		/// <summary>
		/// A single long value for the whole file, the same type as ModFileModule.Fingerprint,
		/// while Modules carries one value per module.
		/// </summary>
		[JsonProperty("fileFingerprint", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public long FileFingerprint { get; set; }
		[JsonProperty("gameVersions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<string> GameVersions { get; set; }
		/// <summary>
		/// Unlike GameVersions, which are plain strings, each entry here also carries a display
		/// name and a numeric type id.
		/// </summary>
		[JsonProperty("sortableGameVersions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<SortableGameVersion> SortableGameVersions { get; set; }
		[JsonProperty("modId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int ModId { get; set; }

		// hash types
		[JsonProperty("hashes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<Hash> Hashes { get; set; }

		[JsonProperty("isEarlyAccessContent", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public bool IsEarlyAccessContent { get; set; }
	}
}
