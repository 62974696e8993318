/*
 * Envelope for a list of Minecraft game versions under the "data" key, with the element type taken
 * from the domain layer; Data is null when the key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Dratavo.Domain.Minecraft.Version;

namespace Dratavo.Server.Contract.Minecraft
{
	public class MinecraftVersionsResponse
	{
		[JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<MinecraftGameVersion> Data { get; set; }
	}
}
