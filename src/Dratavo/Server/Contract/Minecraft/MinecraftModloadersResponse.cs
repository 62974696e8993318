/*
 * Wraps the list of mod loader index entries under "data"; a missing or null key leaves Data null,
 * not empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Minecraft
{
	public class MinecraftModloadersResponse
	{
		[JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<MinecraftModLoaderIndex> Data { get; set; }
	}
}
