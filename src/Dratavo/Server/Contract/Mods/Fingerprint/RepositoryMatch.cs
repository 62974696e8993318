/*
 * A match entry made of an id and a list of latest mod files. Unlike FuzzyMatches it has no single
 * "file" property, and LatestFiles stays null when the key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Dratavo.Server.Contract.Mods.Files;

namespace Dratavo.Server.Contract.Mods.Fingerprint
{
	public class RepositoryMatch
	{
		[JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int Id { get; set; }
		[JsonProperty("latestFiles", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<ModFile> LatestFiles { get; set; }

		public RepositoryMatch()
		{
		}
	}
}
