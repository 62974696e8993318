/*
 * Wraps a list of Mod objects under the data key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.Server.Contract.Mods
{
    public class ModsResponse 
    {
        [JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<Mod> Data { get; set; }

		/// <summary>
		/// Shared instance whose Data list is null, not empty.
		/// </summary>
		public static ModsResponse Empty = new ModsResponse();
	}
}
