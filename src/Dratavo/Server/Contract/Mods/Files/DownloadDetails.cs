/*
 * Download information for one file: a type, two sizes, a URL, extra data carried as a JSON
 * string, and a list of hashes, each mapped to a fixed JSON key.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dratavo.Domain.Projects.Files.Download;

namespace Dratavo.Server.Contract.Mods.Files
{
	public class DownloadDetails
	{
        [JsonProperty("type", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DownloadInfoType Type { get; set; }
        [JsonProperty("fileLength", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long FileLength { get; set; }
        /// <summary>
        /// The property name starts in lower case but is written under the "fileSizeOnDisk" key
        /// from its attribute; like FileLength, it reads as 0 when absent.
        /// </summary>
        [JsonProperty("fileSizeOnDisk", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long fileSizeOnDisk { get; set; }
        [JsonProperty("downloadUrl", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string DownloadUrl { get; set; }
        [JsonProperty("extraJsonData", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ExtraJsonData { get; set; }
        [JsonProperty("hashes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<Hash> Hashes { get; set; }

    /// <summary>
    /// Parameterless constructor that Newtonsoft.Json calls before filling properties by key; it
    /// sets nothing, so Hashes starts null.
    /// </summary>
    public DownloadDetails()
		{
		}
	}
}
