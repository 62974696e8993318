/*
 * Holds the optional website, issues and wiki URLs of a mod, read through Mod.Links; any absent or
 * null key leaves that string null.
 */
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods {
	public class Links {
		[JsonProperty("websiteUrl", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string WebsiteUrl { get; set; }
		
		[JsonProperty("issuesUrl", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string IssuesUrl { get; set; }
		
		[JsonProperty("wikiUrl", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string WikiUrl { get; set; }
	}
}
