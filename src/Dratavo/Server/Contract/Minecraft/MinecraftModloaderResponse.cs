/*
 * Wraps a single mod loader version under the "data" key; Data stays null when the key is missing.
 */
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Minecraft
{
	public class MinecraftModloaderResponse
	{
		[JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public MinecraftModLoaderVersion Data { get; set; }
	}
}
