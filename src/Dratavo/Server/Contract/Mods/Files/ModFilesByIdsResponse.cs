/*
 * Envelope for a list of mod files under the "data" key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.Server.Contract.Mods.Files
{
	public class ModFilesByIdsResponse
	{
		[JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<ModFile> Data { get; set; }

    /// <summary>
    /// A shared instance whose Data is left null, not set to an empty list.
    /// </summary>
    public static ModFilesByIdsResponse Empty = new ModFilesByIdsResponse();
	}
}
