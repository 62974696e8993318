/*
 * One file hash: an algorithm value from the aliased domain FileHashType and the hash text, under
 * the keys "algo" and "value".
 */
using Newtonsoft.Json;
using HashType = Dratavo.Domain.Projects.Files.Integrity.FileHashType;

namespace Dratavo.Server.Contract.Mods.Files
{
	public class Hash
	{
		[JsonProperty("algo", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public HashType Algo { get; set; }
		[JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Value { get; set; }

		public Hash()
		{
		}
	}
}
