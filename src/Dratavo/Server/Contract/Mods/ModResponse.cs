/*
 * Wraps a single Mod under the data key.
 */
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods
{
    public class ModResponse 
    {
        [JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Mod Data { get; set; }

		/// <summary>
		/// Shared instance whose Data is null.
		/// </summary>
		public static ModResponse Empty = new ModResponse();
    }
}
