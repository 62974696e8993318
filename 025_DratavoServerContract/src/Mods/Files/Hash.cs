using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods.Files
{
	public class Hash
	{
		[JsonProperty("algo", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public HashType Algo { get; set; }
		/// <summary>
		/// Compare Value only against a hash made with the algorithm named by Algo.
		/// </summary>
		[JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Value { get; set; }

		public Hash()
		{
		}
	}
}
