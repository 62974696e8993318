/*
 * Holds one record pairing an old and a new file of a mod within a game, with download location,
 * name, dates, sizes and hashes, mapped to camel-case JSON keys by Newtonsoft.Json attributes;
 * Required.Default lets any key be absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.Server.Contract.Mods.Files
{
	public class ProjectFileDeltaDiff
	{
		/// <summary>
		/// Int properties like this stay 0 when their key is absent, and are always written, since
		/// NullValueHandling.Ignore skips only null values.
		/// </summary>
		[JsonProperty("id", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public int Id { get; set; }

		[JsonProperty("gameId", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public int GameId { get; set; }

		[JsonProperty("modId", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public int ModId { get; set; }

		[JsonProperty("oldFileId", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public int OldFileId { get; set; }

		[JsonProperty("newFileId", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public int NewFileId { get; set; }

		[JsonProperty("status", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public int Status { get; set; }

		[JsonProperty("downloadUrl", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public string DownloadUrl { get; set; }

		[JsonProperty("fileName", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public string FileName { get; set; }

		/// <summary>
		/// Dates are kept as raw strings; nothing here parses or checks their format.
		/// </summary>
		[JsonProperty("dateCreated", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public string DateCreated { get; set; }

		[JsonProperty("dateModified", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public string DateModified { get; set; }

		/// <summary>
		/// A long holds sizes above int's maximum of 2,147,483,647 bytes.
		/// </summary>
		[JsonProperty("fileLength", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public long FileLength { get; set; }

		[JsonProperty("fileSizeOnDisk", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public long FileSizeOnDisk { get; set; }

		/// <summary>
		/// Null when the key is absent; a null list is left out on serialization.
		/// </summary>
		[JsonProperty("hashes", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public List<Hash> Hashes { get; set; }

	} //End of Class

} //End of Namespace
