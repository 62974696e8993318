/*
 * Holds the list of fuzzy match results under the "fuzzyMatches" key; the list stays null when the
 * key is missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods.Fingerprint
{
	public class FuzzyMatchesList
	{
		[JsonProperty("fuzzyMatches", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<FuzzyMatches> FuzzyMatches { get; set; }

		public FuzzyMatchesList()
		{
		}
	}
}
