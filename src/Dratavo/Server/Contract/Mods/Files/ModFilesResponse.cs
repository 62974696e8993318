/*
 * Envelope for a list of mod files under the "data" key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.Server.Contract.Mods.Files
{
	public class ModFilesResponse
	{
		[JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<ModFile> Data { get; set; }

    /// <summary>
    /// A shared instance created with Data null rather than an empty list.
    /// </summary>
    public static ModFilesResponse Empty = new ModFilesResponse();
	}
}
