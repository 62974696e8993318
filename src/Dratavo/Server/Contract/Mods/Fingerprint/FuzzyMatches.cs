/*
 * One fuzzy match result, made of an id, the matched mod file and a list of that entry's latest
 * files, all reusing ModFile. File and LatestFiles stay null when their keys are absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Dratavo.Server.Contract.Mods.Files;

namespace Dratavo.Server.Contract.Mods.Fingerprint
{
	public class FuzzyMatches
	{
		[JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int Id { get; set; }
		[JsonProperty("file", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public ModFile File { get; set; }
		[JsonProperty("latestFiles", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<ModFile> LatestFiles { get; set; }

		public FuzzyMatches()
		{
		}
	}
}
