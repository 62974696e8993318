/*
 * Outer envelope whose "data" object in turn holds the fuzzyMatches list.
 */
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods.Fingerprint
{
	public class FuzzyMatchesResponse
	{
		[JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public FuzzyMatchesList Data { get; set; }

		public FuzzyMatchesResponse()
		{
		}

    /// <summary>
    /// A shared instance created with Data null.
    /// </summary>
    public static FuzzyMatchesResponse Empty = new FuzzyMatchesResponse();
	}
}
